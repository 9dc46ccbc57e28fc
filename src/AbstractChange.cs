/*
 * Turns the launch parameters of a popup into a model of pending browser setting changes that the
 * user can accept or decline. The public GetChange switches on "DlgId". Single-change kinds look
 * up one change by "LastId" through ChangeList.FindChange. Grouped kinds gather unresolved changes
 * from ManagerBrowser.Ctrl, scanning from the highest index down. For HP and QS kinds,
 * ProcessChanges drops and accepts Chrome changes that lack an installed, enabled extension,
 * recomputes the dialog id from what remains, optionally appends "_guard", and the private
 * GetChange maps that id to a concrete subclass. When no dialog type fits, the application is
 * asked to shut down and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using BrowserManagerGUI.Wrappers;
using m3comLib;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Base of every popup model. Derived classes supply the description, group and button actions,
    /// and the public properties call those hooks on each read.
    /// </summary>
    public abstract class AbstractChange
    {
        /// <summary>
        /// Backing field for DescriptionMargin. Nothing in this class assigns it, so it holds
        /// default(Thickness) unless a derived class sets it.
        /// </summary>
        protected Thickness _margin;

        #region Properties
        public Thickness DescriptionMargin
        {
            get
            {
                return _margin;
            }
        }

        /// <summary>
        /// Built anew by GetDescription on every read, so each binding gets its own Inline objects
        /// rather than a shared list.
        /// </summary>
        public List<Inline> Description { get { return GetDescription(); } }
        public string Group { get { return GetGroup(); } }
        #endregion
        #region Abstract methods
        //Must be overriden in derivatives
        protected abstract List<Inline> GetDescription();
        protected abstract string GetGroup();
        //Called by accept button
        public abstract void Accept();
        //Called by decline button
        public abstract void Decline();
        #endregion

        /// <summary>
        /// Splits on "&lt;bold&gt;": the first piece is plain text, and each later piece is split
        /// on "&lt;/bold&gt;" into a bold part and a plain tail. For example, "Set
        /// &lt;bold&gt;X&lt;/bold&gt; now" gives Run("Set "), Bold(Run("X")) and Run(" now"). A
        /// "&lt;bold&gt;" with no closing tag makes the rest of that piece bold.
        /// </summary>
        protected List<Inline> ParseInlines(string value)
        {
            ManagerBrowser.Ctrl.Log("Change string: " + value);
            List<Inline> inlines = new List<Inline>();
            string[] bolds = value.Split(new string[] { "<bold>" }, StringSplitOptions.None);
            string[] strs = new string[] { "</bold>" };
            inlines.Add(new Run(bolds[0]));
            for (int i = 1; i < bolds.Length; ++i)
            {
                string[] runs = bolds[i].Split(strs, StringSplitOptions.None);
                inlines.Add(new Bold(new Run(runs[0])));
                if (runs.Length > 1)
                    inlines.Add(new Run(runs[1]));
            }

            return inlines;
        }

        /// <summary>
        /// Null, empty and "0" are rejected with ArgumentOutOfRangeException. Any other value goes
        /// to int.Parse, which throws on non-numeric text.
        /// </summary>
        private static int GetChangeLastId(string lastId)
        {
            if (string.IsNullOrEmpty(lastId) || lastId == "0")
            {
                throw new ArgumentOutOfRangeException("lastId");
            }
            
            ManagerBrowser.Ctrl.Log("LastId: " + lastId);
            
            return int.Parse(lastId);
        }

        /// <summary>
        /// Возвращает урл без "www."
        /// </summary>
        private static string RemoveWWWFromURL(string url)
        {
            if(url.StartsWith("www.", StringComparison.CurrentCultureIgnoreCase))
                url = url.Remove(0, 4);
            return url;
        }

        private static IChange[] GetHP2Changes(string host)
        {
            // Looks for HP changes that need resolving.
            List<IChange> hp_changes = new List<IChange>();
            if (!string.IsNullOrEmpty(host))
                host = RemoveWWWFromURL(host);
            // The scan runs from the highest index down, so without a host the last-stored
            // matching change decides which host is grouped.
            for (int i = ManagerBrowser.Ctrl.ChangeCount - 1; i >= 0; --i)
            {
                IChange curr_change = ManagerBrowser.Ctrl.Change[i];
                if (curr_change.Type != "HP" || !curr_change.NeedResolve)
                    continue;
                if (host == null || host.Length == 0)
                {
                    host = RemoveWWWFromURL(curr_change.To);
                }
                else
                {
                    if (RemoveWWWFromURL(curr_change.To) != host)
                        continue;
                }

                ManagerBrowser.Ctrl.Log("Using change with id " + curr_change.Id.ToString());
                hp_changes.Add(curr_change);
            }

            ManagerBrowser.Ctrl.Log("There are " + hp_changes.Count.ToString() + " changes in list");
            return hp_changes.ToArray();
        }
        /// <summary>
        /// Same selection as GetHP2Changes, but the host is taken from ToUrl through get_HostName
        /// instead of comparing To directly.
        /// </summary>
        private static IChange[] GetQS2Changes(string host)
        {
            // Looks for QS changes that need resolving.
            List<IChange> qs_changes = new List<IChange>();
            if (!string.IsNullOrEmpty(host))
                host = RemoveWWWFromURL(host);
            for (int i = ManagerBrowser.Ctrl.ChangeCount - 1; i >= 0; --i)
            {
                IChange curr_change = ManagerBrowser.Ctrl.Change[i];
                ManagerBrowser.Ctrl.Log("Working with change with id " + curr_change.Id);
                if (curr_change.Type != "QS" || !curr_change.NeedResolve)
                {
                    ManagerBrowser.Ctrl.Log("Skiping change because " + (curr_change.Type != "QS" ? "not QS" : "not need resolve"));
                    continue;
                }
                if (host == null || host.Length == 0)
                {
                    host = RemoveWWWFromURL(ManagerBrowser.Ctrl.get_HostName(curr_change.ToUrl));
                    ManagerBrowser.Ctrl.Log("Init host: " + host);
                }
                else
                {
                    if (RemoveWWWFromURL(ManagerBrowser.Ctrl.get_HostName(curr_change.ToUrl)) != host)
                    {
                        ManagerBrowser.Ctrl.Log("Skiping change because change.ToUrl!=host");
                        continue;
                    }
                }

                ManagerBrowser.Ctrl.Log("Using change with id " + curr_change.Id.ToString());
                qs_changes.Add(curr_change);
            }

            ManagerBrowser.Ctrl.Log("There are " + qs_changes.Count.ToString() + " changes in list");
            return qs_changes.ToArray();
        }
        /// <summary>
        /// Takes every unresolved HP or QS change regardless of host or browser, in the same
        /// backward order.
        /// </summary>
        private static IChange[] GetHPQS2Changes()
        {
            List<IChange> changes = new List<IChange>();
            for (int i = ManagerBrowser.Ctrl.ChangeCount - 1; i >= 0; --i)
            {
                IChange curr_change = ManagerBrowser.Ctrl.Change[i];
                if (curr_change.Type != "QS" && curr_change.Type != "HP")
                    continue;
                if (!curr_change.NeedResolve)
                    continue;
                ManagerBrowser.Ctrl.Log("Using change with id " + curr_change.Id.ToString());
                changes.Add(curr_change);
            }

            ManagerBrowser.Ctrl.Log("There are " + changes.Count.ToString() + " changes in list");
            return changes.ToArray();
        }
        /// <summary>
        /// Returns all unresolved shortcut changes only if a change with this id exists; otherwise
        /// an empty array.
        /// </summary>
        private static IChange[] GetScut2Changes(int id)
        {
            List<IChange> changes = new List<IChange>();
            int count = ManagerBrowser.Ctrl.ChangeCount;
            // Walks backward until the given id is found. count ends as that change's index plus
            // one, or 0 if the id is absent.
            while (count > 0 && ManagerBrowser.Ctrl.Change[count - 1].Id != id)
            {
                --count;
            }
            // The id only gates the result: once it exists, every unresolved SCUT change is
            // returned, not just the one with that id.
            if (count != 0)
            {
                for (int i = ManagerBrowser.Ctrl.ChangeCount - 1; i >= 0; --i)
                {
                    IChange curr_change = ManagerBrowser.Ctrl.Change[i];
                    if (curr_change.Type != "SCUT")
                        continue;
                    if (!curr_change.NeedResolve)
                        continue;
                    ManagerBrowser.Ctrl.Log("Using change with id " + curr_change.Id.ToString());
                    changes.Add(curr_change);
                }
            }

            ManagerBrowser.Ctrl.Log("There are " + changes.Count.ToString() + " changes in list");
            return changes.ToArray();
        }

        /// <summary>
        /// With several changes, the result is true when every BrowserId begins with the first
        /// change's two leading characters. With one change, it is true when that browser is a
        /// profile or has more than one profile. An empty array throws on changes[0].
        /// </summary>
        private static bool ChangeOnlyInProfiles(params IChange[] changes)
        {
            bool result = false;
            if (changes.Length > 1)
            {
                string prefix = changes[0].BrowserId.Substring(0, 2);
                result = changes.All(c => c.BrowserId.StartsWith(prefix));
            }
            else
            {
                Browser br = Browser.GetBrowser(changes[0].BrowserId);
                result = br.IsProfile || br.ProfilesCount > 1;
            }
            return result;
        }

        /// <summary>
        /// Maps a computed dialog id to a model. The single kinds wrap only changes[0], and an
        /// unmatched id leaves the result null.
        /// </summary>
        private static AbstractChange GetChange(string dlg_id, IChange[] changes)
        {
            AbstractChange result = null;

            ManagerBrowser.Ctrl.Log("DlgId after changes processing: " + dlg_id);

            //Isolation by DlgId
            switch (dlg_id)
            {
                case "hp":
                case "qs":
                    {
                        result = new SingleChange(changes[0]);
                        break;
                    }
                case "hp_guard":
                case "qs_guard":
                    {
                        result = new GuardSingleChange(changes[0]);
                        break;
                    }
                case "hp2":
                case "qs2":
                case "hp_qs2":
                    {
                        result = new MultipleChangesInMultipleBrowsers(changes);
                        break;
                    }
                case "hp2_guard":
                case "qs2_guard":
                case "hp_qs2_guard":
                    {
                        result = new GuardMultipleChangesInMultipleBrowsers(changes);
                        break;
                    }
                case "hp_qs":
                    {
                        result = new MultipleChangesInOneBrowser(changes);
                        break;
                    }
                case "hp_qs_guard":
                    {
                        result = new GuardMultipleChangesInOneBrowser(changes);
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Filters the changes, chooses the dialog id from how many HP and QS changes remain and in
        /// how many browsers, and then builds the model. The guard flag is only a request; the
        /// suffix is added only when a host to guard is found.
        /// </summary>
        private static AbstractChange ProcessChanges(bool guard, params IChange[] changes)
        {
            AbstractChange result = null;
            int hpCount = 0, qsCount = 0;
            HashSet<string> browserIds = new HashSet<string>();

            List<IChange> ignoredChanges = new List<IChange>();
            List<IChange> acceptedChanges = new List<IChange>();
            foreach (IChange change in changes)
            {
                bool ok = true;
                // Only ids starting with "GC" are checked. The && stops early, so the enabled
                // state is not queried when the extension is not installed.
                if (change.BrowserId.StartsWith("GC"))
                {
                    ok = ok && ManagerBrowser.Ctrl.get_IsBmExtensionInstalled(change.BrowserId);
                    ok = ok && ManagerBrowser.Ctrl.get_IsBmExtensionEnabled(change.BrowserId);
                }
                if (ok)
                {
                    acceptedChanges.Add(change);
                    browserIds.Add(change.BrowserId);
                    // Any type other than "HP" is counted as QS, so the counts assume only HP and
                    // QS changes arrive here.
                    if (change.Type == "HP")
                        hpCount++;
                    else
                        qsCount++;
                }
                else
                {
                    ignoredChanges.Add(change);
                }
            }

            //Accept changes which are ignored
            ignoredChanges.ForEach(delegate(IChange change) { change.Accept(); });
            
            // Reached with nothing left only when every change was filtered out and already
            // accepted above.
            if (acceptedChanges.Count > 0)
            {
                string dlgId = "";
                // With no QS changes, one HP gives "hp" and two or more give "hp2". For example, 2
                // HP and 3 QS fall to the default case and give "hp_qs2".
                if (hpCount > 0)
                {
                    // One HP and one QS change in a single browser give "hp_qs"; any other mix
                    // gives "hp_qs2" across browsers.
                    switch (qsCount)
                    {
                        case 0:
                            {
                                dlgId = hpCount == 1 ? "hp" : "hp2";
                                break;
                            }
                        case 1:
                            {
                                dlgId = hpCount == 1 && browserIds.Count == 1 ? "hp_qs" : "hp_qs2";
                                break;
                            }
                        default:
                            {
                                dlgId = "hp_qs2";
                                break;
                            }
                    }
                }
                else
                {
                    if (qsCount > 0)
                    {
                        if (qsCount == 1)
                            dlgId = "qs";
                        else
                            dlgId = "qs2";
                    }
                    else //Something wrong
                    {
                        // Execution continues after this Shutdown call. dlgId stays empty, so no
                        // model is built and null is returned.
                        ManagerBrowser.Ctrl.Log("Something wrong... Can't define popup type");
                        Application.Current.Shutdown();
                    }
                }
                if (!string.IsNullOrEmpty(dlgId))
                {
                    // guard is reused as the result of the host search. The loop stops at the
                    // first accepted change whose ToUrl yields a non-empty host from
                    // get_HostToGuard.
                    if (guard)
                    {
                        guard = false;
                        for (int i = 0; i < acceptedChanges.Count && !guard; ++i)
                        {
                            guard = !string.IsNullOrEmpty(ManagerBrowser.Ctrl.get_HostToGuard(acceptedChanges[i].ToUrl));
                        }

                        if (guard)
                            dlgId += "_guard";
                    }
                    result = GetChange(dlgId, acceptedChanges.ToArray());
                }
            }
            else
            {
                // Every change came from a "GC" browser without the extension and was accepted
                // above, so there is nothing to ask the user.
                ManagerBrowser.Ctrl.Log("All changes were accepted, because they were made in Google Chrome without Browser Manager extension in profiles");
                Application.Current.Shutdown();
            }

            return result;
        }

        /// <summary>
        /// Entry point. "DlgId" must be present, or the dictionary indexer throws
        /// KeyNotFoundException, and the single-change kinds also require "LastId". If FindChange
        /// yields null for the hosts, dflt or scut kinds, the model constructor throws
        /// ArgumentNullException.
        /// </summary>
        public static AbstractChange GetChange(Dictionary<string, string> parameters)
        {
            AbstractChange result = null;
            string host;

            switch (parameters["DlgId"])
            {
                case "hosts":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        result = new HostsChange(ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "HOSTS"));
                        break;
                    }
                case "dflt":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        result = new DefaultBrowserChange(ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "DFLT"));
                        break;
                    }
                case "scut":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        result = new SingleShortcutChange(ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "SCUT"));
                        break;
                    }
                case "scut2":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        result = new MultipleShortcutsChange(GetScut2Changes(GetChangeLastId(parameters["LastId"])));
                        break;
                    }
                case "hp":
                case "qs":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        // The change type comes from the upper-cased dialog id, so "hp" looks up
                        // type "HP" and "qs" looks up "QS".
                        result = ProcessChanges(false, ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), parameters["DlgId"].ToUpper()));
                        break;
                    }
                case "hp_guard":
                case "qs_guard":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        IChange[] changes = new IChange[1];
                        // The type is chosen by whether the upper-cased id contains "HP", so
                        // "hp_guard" maps to "HP" and "qs_guard" maps to "QS".
                        changes[0] = ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), parameters["DlgId"].ToUpper().Contains("HP") ? "HP" : "QS");
                        result = ProcessChanges(true, changes);
                        break;
                    }
                case "hp_qs":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        // The order of the list must stay as it is: HP first, then QS.
                        IChange[] changes = new IChange[]{
                            ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "HP"),
                            ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "QS")
                        };
                        result = ProcessChanges(false, changes);
                        break;
                    }
                case "hp_qs_guard":
                    {
                        ManagerBrowser.Ctrl.Log("Get LastId param");
                        // The order of the list must stay as it is: HP first, then QS.
                        IChange[] changes = new IChange[]{
                            ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "HP"),
                            ChangeList.FindChange(GetChangeLastId(parameters["LastId"]), "QS")
                        };
                        result = ProcessChanges(true, changes);
                        break;
                    }
                case "hp2":
                    {
                        ManagerBrowser.Ctrl.Log("Get HP_host param");
                        // HP_host is optional. Passing null lets GetHP2Changes take the host from
                        // the first matching change.
                        if (parameters.TryGetValue("HP_host", out host))
                        {
                            ManagerBrowser.Ctrl.Log("HP_host value " + host);
                        }
                        else
                        {
                            ManagerBrowser.Ctrl.Log("HP_host param was not found");
                            host = null;
                        }
                        result = ProcessChanges(false, GetHP2Changes(host));
                        break;
                    }
                case "hp2_guard":
                    {
                        ManagerBrowser.Ctrl.Log("Get HP_host param");
                        if (parameters.TryGetValue("HP_host", out host))
                        {
                            ManagerBrowser.Ctrl.Log("HP_host value " + host);
                        }
                        else
                        {
                            ManagerBrowser.Ctrl.Log("HP_host param was not found");
                            host = null;
                        }
                        result = ProcessChanges(true, GetHP2Changes(host));
                        break;
                    }
                case "qs2":
                    {
                        ManagerBrowser.Ctrl.Log("Get QS_host param");
                        // QS_host is optional in the same way, and null lets GetQS2Changes derive
                        // the host from the first matching change's ToUrl.
                        if (parameters.TryGetValue("QS_host", out host))
                        {
                            ManagerBrowser.Ctrl.Log("QS_host value " + host);
                        }
                        else
                        {
                            ManagerBrowser.Ctrl.Log("QS_host param was not found");
                            host = null;
                        }
                        result = ProcessChanges(false, GetQS2Changes(host));
                        break;
                    }
                case "qs2_guard":
                    {
                        ManagerBrowser.Ctrl.Log("Get QS_host param");
                        if (parameters.TryGetValue("QS_host", out host))
                        {
                            ManagerBrowser.Ctrl.Log("QS_host value " + host);
                        }
                        else
                        {
                            ManagerBrowser.Ctrl.Log("QS_host param was not found");
                            host = null;
                        }
                        result = ProcessChanges(true, GetQS2Changes(host));
                        break;
                    }
                case "hp_qs2":
                    {
                        // The mixed kind takes no host parameter and groups every unresolved HP
                        // and QS change.
                        result = ProcessChanges(false, GetHPQS2Changes());
                        break;
                    }
                case "hp_qs2_guard":
                    {
                        result = ProcessChanges(true, GetHPQS2Changes());
                        break;
                    }
                default:
                    {
                        ManagerBrowser.Ctrl.Log("Unknown DlgId... Shutdown..." + parameters["DlgId"]);
                        // An unrecognized id shuts the application down and returns null to the
                        // caller.
                        Application.Current.Shutdown();
                        break;
                    }
            }

            return result;
        }
    }
}
