using System;
using System.IO;
using m3comLib;
using Xunit;

// The tests share the stand-in's one state file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrowserManagerGUI.Tests
{
    /// <summary>
    /// The stand-in's state file that M3COM_STATE points at; each test writes the state it needs.
    /// </summary>
    static class TestState
    {
        private static readonly string _path = Path.Combine(Path.GetTempPath(), "bmgui-tests-" + Guid.NewGuid().ToString("N") + ".xml");

        static TestState()
        {
            Environment.SetEnvironmentVariable("M3COM_STATE", _path);
        }

        public static void Write(State state)
        {
            state.Save(_path);
            File.Delete(State.LogPath(_path));
        }

        public static State Read()
        {
            return State.Load(_path);
        }

        public static string Log
        {
            get { return File.Exists(State.LogPath(_path)) ? File.ReadAllText(State.LogPath(_path)) : ""; }
        }
    }
}
