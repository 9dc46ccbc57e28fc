' Stand-in for the browser guard service's COM class: it reads the state file on every call,
' writes it back after every change, and logs what only the real service could do.
Imports System.IO

Namespace m3comLib

    Public Class CoCtrl
        Implements ICtrl

        Private Shared Function Load() As State
            Return State.Load(State.CurrentPath())
        End Function

        Private Shared Sub Save(s As State)
            s.Save(State.CurrentPath())
        End Sub

        ' The state's entry for a browser the service knows; ArgumentOutOfRangeException otherwise.
        Private Shared Function KnownBrowser(browserId As String) As BrowserEntry
            Dim b As BrowserEntry = Load().FindBrowser(browserId)
            If b Is Nothing Then Throw New ArgumentOutOfRangeException(NameOf(browserId), browserId, "Unknown browser")
            Return b
        End Function

        ' One line in the log file beside the state file.
        Friend Shared Sub WriteLog(text As String)
            Dim line As String = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") & " " & text & Environment.NewLine
            File.AppendAllText(State.LogPath(State.CurrentPath()), line)
        End Sub

        Public Sub Authorize(key As String) Implements ICtrl.Authorize
            Dim magicKey As String = Load().MagicKey
            If String.IsNullOrEmpty(magicKey) OrElse key <> magicKey Then
                Throw New UnauthorizedAccessException("Wrong key")
            End If
        End Sub

        Public Sub Log(text As String) Implements ICtrl.Log
            WriteLog(text)
        End Sub

        Public Sub ShowDialog(dlgId As String, hwnd As Integer) Implements ICtrl.ShowDialog
            Program.StartGui(dlgId, New String() {"FromCOM=true"})
        End Sub

        Public WriteOnly Property WriteStrategy As String Implements ICtrl.WriteStrategy
            Set(value As String)
                Dim s As State = Load()
                s.WriteStrategy = value
                Save(s)
            End Set
        End Property

        Public Sub StartBrowsers() Implements ICtrl.StartBrowsers
            WriteLog("StartBrowsers")
        End Sub

        Public ReadOnly Property DistrLocale As String Implements ICtrl.DistrLocale
            Get
                Return Load().DistrLocale
            End Get
        End Property

        Public ReadOnly Property RawClid(n As Integer) As String Implements ICtrl.RawClid
            Get
                Dim c As ClidEntry = Load().Clids.Find(Function(x) x.Index = n)
                Return If(c Is Nothing, "", c.Value)
            End Get
        End Property

        Public ReadOnly Property ChangeCount As Integer Implements ICtrl.ChangeCount
            Get
                Return Load().Changes.Count
            End Get
        End Property

        ' Oldest first: index ChangeCount - 1 is the newest.
        Public ReadOnly Property Change(index As Integer) As IChange Implements ICtrl.Change
            Get
                Return New CoChange(Load().Changes(index).Id)
            End Get
        End Property

        Public ReadOnly Property HostName(url As String) As String Implements ICtrl.HostName
            Get
                If String.IsNullOrEmpty(url) Then Return ""
                Dim host As String = url.Trim()
                Dim schemeEnd As Integer = host.IndexOf("://", StringComparison.Ordinal)
                If schemeEnd >= 0 Then host = host.Substring(schemeEnd + 3)
                Dim pathStart As Integer = host.IndexOfAny(New Char() {"/"c, "?"c, "#"c, "\"c})
                If pathStart >= 0 Then host = host.Substring(0, pathStart)
                Dim userEnd As Integer = host.LastIndexOf("@"c)
                If userEnd >= 0 Then host = host.Substring(userEnd + 1)
                Dim portStart As Integer = host.IndexOf(":"c)
                If portStart >= 0 Then host = host.Substring(0, portStart)
                Return host.ToLowerInvariant()
            End Get
        End Property

        Public ReadOnly Property HostToGuard(url As String) As String Implements ICtrl.HostToGuard
            Get
                Dim host As String = HostName(url)
                If host = "" Then Return ""
                If Load().GuardedHosts.Exists(Function(h) String.Equals(h, host, StringComparison.OrdinalIgnoreCase)) Then
                    Return host
                End If
                Return ""
            End Get
        End Property

        Public ReadOnly Property IsBmExtensionInstalled(browserId As String) As Boolean Implements ICtrl.IsBmExtensionInstalled
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return b IsNot Nothing AndAlso b.BmExtensionInstalled
            End Get
        End Property

        Public ReadOnly Property IsBmExtensionEnabled(browserId As String) As Boolean Implements ICtrl.IsBmExtensionEnabled
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return b IsNot Nothing AndAlso b.BmExtensionEnabled
            End Get
        End Property

        Public ReadOnly Property ExtensionCount(browserId As String) As Integer Implements ICtrl.ExtensionCount
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return If(b Is Nothing, 0, b.Extensions.Count)
            End Get
        End Property

        Public ReadOnly Property Extension(browserId As String, index As Integer) As IExtension Implements ICtrl.Extension
            Get
                Dim b As BrowserEntry = KnownBrowser(browserId)
                Return New CoExtension(browserId, b.Extensions(index).Id)
            End Get
        End Property

        Public ReadOnly Property BrowserWindowCount(prefix As String) As Integer Implements ICtrl.BrowserWindowCount
            Get
                Dim w As WindowCountEntry = Load().WindowCounts.Find(Function(x) x.Prefix = prefix)
                Return If(w Is Nothing, 0, w.Count)
            End Get
        End Property

        Public ReadOnly Property PathToBrowser(browserId As String) As String Implements ICtrl.PathToBrowser
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return If(b Is Nothing, "", b.Path)
            End Get
        End Property

        Public Property HP(browserId As String) As String Implements ICtrl.HP
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return If(b Is Nothing, "", b.HP)
            End Get
            Set(value As String)
                Dim s As State = Load()
                Dim b As BrowserEntry = s.FindBrowser(browserId)
                If b Is Nothing Then Return
                b.HP = value
                Save(s)
            End Set
        End Property

        ' The search engine id.
        Public Property QS(browserId As String) As String Implements ICtrl.QS
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return If(b Is Nothing, "", b.QS)
            End Get
            Set(value As String)
                Dim s As State = Load()
                Dim b As BrowserEntry = s.FindBrowser(browserId)
                If b Is Nothing Then Return
                b.QS = value
                Save(s)
            End Set
        End Property

        ' "off", "on" or "auto" for hp, qs, dflt, hosts, scut.
        Public Property Protect(id As String) As String Implements ICtrl.Protect
            Get
                Dim p As KeyValueEntry = Load().Protects.Find(Function(x) x.Key = id)
                Return If(p Is Nothing, "", p.Value)
            End Get
            Set(value As String)
                Dim s As State = Load()
                Dim p As KeyValueEntry = s.Protects.Find(Function(x) x.Key = id)
                If p Is Nothing Then
                    s.Protects.Add(New KeyValueEntry With {.Key = id, .Value = value})
                Else
                    p.Value = value
                End If
                Save(s)
            End Set
        End Property

        Public Property TrayIcon As Boolean Implements ICtrl.TrayIcon
            Get
                Return Load().TrayIcon
            End Get
            Set(value As Boolean)
                Dim s As State = Load()
                s.TrayIcon = value
                Save(s)
            End Set
        End Property

        Public Property AutoRun As Boolean Implements ICtrl.AutoRun
            Get
                Return Load().AutoRun
            End Get
            Set(value As Boolean)
                Dim s As State = Load()
                s.AutoRun = value
                Save(s)
            End Set
        End Property

        Public ReadOnly Property IsWin8 As Boolean Implements ICtrl.IsWin8
            Get
                Return Load().IsWin8
            End Get
        End Property

        Public ReadOnly Property DefaultBrowserId As String Implements ICtrl.DefaultBrowserId
            Get
                Return Load().DefaultBrowserId
            End Get
        End Property

        Public Sub SetDefaultBrowserById(browserId As String) Implements ICtrl.SetDefaultBrowserById
            Dim s As State = Load()
            s.DefaultBrowserId = browserId
            Save(s)
        End Sub

        ' What the system's default-apps dialog would be asked. The stand-in's chooser changes
        ' nothing itself; "Revert changing" puts back the id held before the last other request.
        Public WriteOnly Property DefaultBrowser As String Implements ICtrl.DefaultBrowser
            Set(value As String)
                WriteLog("DefaultBrowser dialog " & value)
                Dim s As State = Load()
                If value = "Revert changing" Then
                    If Not String.IsNullOrEmpty(s.HeldDefaultBrowserId) Then s.DefaultBrowserId = s.HeldDefaultBrowserId
                Else
                    s.HeldDefaultBrowserId = s.DefaultBrowserId
                End If
                Save(s)
            End Set
        End Property

        Public ReadOnly Property TranslatedItem(key As String) As String Implements ICtrl.TranslatedItem
            Get
                Dim t As KeyValueEntry = Load().TranslatedItems.Find(Function(x) x.Key = key)
                Return If(t Is Nothing, key, t.Value)
            End Get
        End Property

        Public Sub FixShortcuts(path As String) Implements ICtrl.FixShortcuts
            WriteLog("FixShortcuts restored " & path)
        End Sub

        Public ReadOnly Property BrowserCount As Integer Implements ICtrl.BrowserCount
            Get
                Return Load().Browsers.Count
            End Get
        End Property

        Public ReadOnly Property BrowserId(index As Integer) As String Implements ICtrl.BrowserId
            Get
                Return Load().Browsers(index).Id
            End Get
        End Property

        Public ReadOnly Property BrowserName(browserId As String) As String Implements ICtrl.BrowserName
            Get
                Dim b As BrowserEntry = KnownBrowser(browserId)
                Return b.Name
            End Get
        End Property

        Public ReadOnly Property SearchEngineCount(browserId As String) As Integer Implements ICtrl.SearchEngineCount
            Get
                Dim b As BrowserEntry = Load().FindBrowser(browserId)
                Return If(b Is Nothing, 0, b.SearchEngines.Count)
            End Get
        End Property

        Public ReadOnly Property SearchEngine(browserId As String, index As Integer) As ISearchEngine Implements ICtrl.SearchEngine
            Get
                Dim b As BrowserEntry = KnownBrowser(browserId)
                Dim e As SearchEngineEntry = b.SearchEngines(index)
                Return New CoSearchEngine(e.Id, e.Name)
            End Get
        End Property

    End Class

End Namespace
