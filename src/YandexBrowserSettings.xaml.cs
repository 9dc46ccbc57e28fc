/*
 * Provides a WPF settings page for the Yandex browser. It shows the browser's version and search
 * engine, binds a make-default button to the shared DefaultBrowser state, and lists the browser's
 * extensions as toggleable items. Toggling an extension stores the new state as pending, passes a
 * path string to Clicker.Visit, and raises ValueChanged once. ApplyChanges then writes the pending
 * states into YandexBrowser.Extensions and resets that flag. CommitPolicy tells the host how to
 * commit, based on those flags and the number of open browser windows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using m3comLib;
using System.Net;
using System.Windows.Input;
using System.Windows.Media.Effects;
using BrowserManagerGUI.Helpers;

namespace BrowserManagerGUI
{
  /// <summary>
  /// Interaction logic for YandexBrowserSettings.xaml
  /// </summary>
  public partial class YandexBrowserSettings : UserControl, IContent
  {
    private bool _changed = false;
    /// <summary>
    /// Holds pending extension states keyed by extension id; a later toggle of the same id
    /// overwrites the earlier value.
    /// </summary>
    private Dictionary<string, bool> _newExtensionActivity = new Dictionary<string, bool>();
    private SolidColorBrush SelectionBrush = new SolidColorBrush(Colors.Black);
    private bool _makeDefaultBrowser = false;

    private delegate void ExtensionActivityChangedDelegate(string id, string name, bool value);
    Action<string> updateAction;

    public YandexBrowserSettings()
    {
      InitializeComponent();
      SelectionBrush.Opacity = 0.05;
      TitleTextBox.Text = Properties.Resources.AdYandexBrowserText + " " + YandexBrowser.Version;
      QuickSearchTextBlock.Text = YandexBrowser.SearchEngine;
      // Both bindings track DefaultBrowser.BrowserId and pass this browser's id as the parameter,
      // so each converter receives the current default id and this page's id.
      MakeDefaultBrowserButton.SetBinding(IsEnabledProperty, new Binding()
      {
        Source = DefaultBrowser.Instance,
        Path = new PropertyPath(nameof(DefaultBrowser.BrowserId)),
        Converter = new DefaultBrowserButtonIsEnbledConverter(),
        ConverterParameter = YandexBrowser.BrowserId
      });

      MakeDefaultBrowserButton.SetBinding(ContentProperty, new Binding()
      {
        Source = DefaultBrowser.Instance,
        Path = new PropertyPath(nameof(DefaultBrowser.BrowserId)),
        Converter = new DefaultBrowserButtonContentConverter(),
        ConverterParameter = YandexBrowser.BrowserId
      });

      List<BrowserExtension> itemsSource = new List<BrowserExtension>();
      foreach (var item in YandexBrowser.Extensions)
      {
        // The handler is attached after construction, so setting Active inside the constructor
        // raises no event for the initial state.
        var be = new BrowserExtension(item.Id, item.Name, item.Enable);
        be.ActivityChanged += ActivityChangedHandler;
        itemsSource.Add(be);
      }
      ExtensionsListBox.ItemsSource = itemsSource.ToArray();
    }

    private void Grid_MouseEnter(object sender, MouseEventArgs e)
    {
      (sender as Grid).Background = SelectionBrush;
    }

    private void Grid_MouseLeave(object sender, MouseEventArgs e)
    {
      (sender as Grid).Background = Brushes.Transparent;
    }

    private void MakeDefaultBrowserButton_Click(object sender, RoutedEventArgs e)
    {
      // The string passed here is "browsers.yandex.1.dodflt".
      Clicker.Visit(Path + "dodflt");
      DefaultBrowser.Instance.BrowserId = YandexBrowser.BrowserId;      
      // ValueChanged fires with "dflt" only when no extension change is pending and a handler is
      // subscribed; otherwise _makeDefaultBrowser stays unchanged.
      if (_changed == true || updateAction == null)
        return;
      updateAction("dflt");
      _makeDefaultBrowser = true;
    }

    private void ActivityChangedHandler(string id, string name, bool value)
    {
      _newExtensionActivity[id] = value;
      // For example, enabling an extension named "Ad.Block" sends
      // "browsers.yandex.1.extensions.Ad_Block.on".
      Clicker.Visit(Path + $"extensions.{WebUtility.HtmlEncode(name).Replace(".", "_")}.{(value ? "on" : "off")}");

      // _changed limits the "ext" notification to once until ApplyChanges resets it.
      if (_changed == true || updateAction == null)
        return;
      updateAction("ext");
      _changed = true;
    }      

    public event Action<string> ValueChanged
    {
      add { updateAction += value; }
      remove { updateAction -= value; }
    }
    public void ApplyChanges()
    {
      // Only pending ids that match an entry in YandexBrowser.Extensions are applied.
      if (_newExtensionActivity.Count > 0)
      {
        bool val;
        foreach (var browserExtension in YandexBrowser.Extensions)
        {
          if (_newExtensionActivity.TryGetValue(browserExtension.Id, out val) == true)
            browserExtension.Enable = val;
        }
      }
      _changed = false;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // The popup takes the clicked button's content as its data and is centred on that button.
      var btn = (Button)sender;
      Hint.DataContext = btn.Content;
      Hint.PlacementTarget = btn;
      Hint.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
      Hint.IsOpen = true;
    }

    object IContent.Content => this.Content;

    public CommitPolicy CommitPolicy
    {
      get
      {
        if (_changed == true)
        {
          // Id.Substring(0, 2) gives "Ya". With zero windows the change commits normally, with one
          // the browser needs a restart, and with more the commit is postponed.
          switch (Wrappers.ManagerBrowser.Ctrl.get_BrowserWindowCount(Id.Substring(0, 2)))
          {
            case 0:
              return CommitPolicy.UsualCommit;
            case 1:
              return CommitPolicy.NeedRestart;
            default:
              return CommitPolicy.Postopone;
          }
        }
        // When no extension change is pending, a commit is requested only if the make-default step
        // recorded a change.
        return _makeDefaultBrowser == true ? CommitPolicy.UsualCommit : CommitPolicy.NothingCommit;
      }
    }

    public string Id => "YandexBrowser";

    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The popup is shifted down by half the grid's new height, so a 200-pixel grid gives an
      // offset of 100.
      Hint.VerticalOffset = e.NewSize.Height / 2;
    }

    private void ClosePopupButton_Click(object sender, RoutedEventArgs e)
    {
      Hint.IsOpen = false;
    }

    public string Path => "browsers.yandex.1.";

    private class BrowserExtension
    {
      private bool _activity;

      public string Name { get; private set; }
      /// <summary>
      /// The setter raises ActivityChanged on every assignment, even when the value is the same.
      /// </summary>
      public bool Active
      {
        get => _activity;
        set
        {
          _activity = value;
          OnActivityChanged();
        }
      }
      public string Id { get; private set; }

      public event ExtensionActivityChangedDelegate ActivityChanged;

      public BrowserExtension(string id, string name, bool active)
      {
        Name = name;
        Active = active;
        Id = id;
      }

      private void OnActivityChanged()
      {
        ActivityChanged?.Invoke(Id, Name, _activity);
      }
    }
  }
}
