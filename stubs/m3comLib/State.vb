' Stand-in for the browser guard service: the state it would keep, as one XML file that the
' stand-in CoCtrl reads on every call and writes back after every change.
Imports System.Collections.Generic
Imports System.IO
Imports System.Xml
Imports System.Xml.Serialization

Namespace m3comLib

    Public Class State
        <XmlArrayItem("Browser")> Public Property Browsers As New List(Of BrowserEntry)
        <XmlArrayItem("Change")> Public Property Changes As New List(Of ChangeEntry)
        <XmlArrayItem("Host")> Public Property GuardedHosts As New List(Of String)
        <XmlArrayItem("Family")> Public Property WindowCounts As New List(Of WindowCountEntry)
        <XmlArrayItem("Protect")> Public Property Protects As New List(Of KeyValueEntry)
        Public Property TrayIcon As Boolean
        Public Property AutoRun As Boolean
        Public Property IsWin8 As Boolean
        Public Property DefaultBrowserId As String = ""
        ' The DefaultBrowserId held before the last chooser request other than "Revert changing".
        Public Property HeldDefaultBrowserId As String = ""
        Public Property DistrLocale As String = ""
        <XmlArrayItem("Clid")> Public Property Clids As New List(Of ClidEntry)
        <XmlArrayItem("Item")> Public Property TranslatedItems As New List(Of KeyValueEntry)
        Public Property WriteStrategy As String = ""
        Public Property MagicKey As String = ""

        ' M3COM_STATE when set, else m3state.xml beside the assembly.
        Public Shared Function CurrentPath() As String
            Dim fromEnv As String = Environment.GetEnvironmentVariable("M3COM_STATE")
            If Not String.IsNullOrEmpty(fromEnv) Then Return fromEnv
            Return Path.Combine(Path.GetDirectoryName(GetType(CoCtrl).Assembly.Location), "m3state.xml")
        End Function

        ' The log file beside a state file: same name with the extension .log.
        Public Shared Function LogPath(statePath As String) As String
            Return Path.ChangeExtension(statePath, ".log")
        End Function

        ' A missing file gives an empty state.
        Public Shared Function Load(statePath As String) As State
            If Not File.Exists(statePath) Then Return New State()
            Using stream As FileStream = File.OpenRead(statePath)
                Return CType(New XmlSerializer(GetType(State)).Deserialize(stream), State)
            End Using
        End Function

        Public Sub Save(statePath As String)
            Dim settings As New XmlWriterSettings With {.Indent = True}
            Using writer As XmlWriter = XmlWriter.Create(statePath, settings)
                Dim serializer As New XmlSerializer(GetType(State))
                serializer.Serialize(writer, Me)
            End Using
        End Sub

        ' Nothing when there is no browser with that id.
        Public Function FindBrowser(id As String) As BrowserEntry
            Return Browsers.Find(Function(b) b.Id = id)
        End Function

        ' Nothing when there is no change with that id.
        Public Function FindChange(id As Integer) As ChangeEntry
            Return Changes.Find(Function(c) c.Id = id)
        End Function
    End Class

    Public Class BrowserEntry
        <XmlAttribute> Public Property Id As String = ""
        <XmlAttribute> Public Property Name As String = ""
        ' Install path; "" when not installed.
        <XmlAttribute> Public Property Path As String = ""
        <XmlAttribute> Public Property HP As String = ""
        ' Id of the current search engine.
        <XmlAttribute> Public Property QS As String = ""
        <XmlAttribute> Public Property BmExtensionInstalled As Boolean
        <XmlAttribute> Public Property BmExtensionEnabled As Boolean
        <XmlArrayItem("Engine")> Public Property SearchEngines As New List(Of SearchEngineEntry)
        <XmlArrayItem("Extension")> Public Property Extensions As New List(Of ExtensionEntry)
    End Class

    Public Class SearchEngineEntry
        <XmlAttribute> Public Property Id As String = ""
        <XmlAttribute> Public Property Name As String = ""
    End Class

    Public Class ExtensionEntry
        <XmlAttribute> Public Property Id As String = ""
        <XmlAttribute> Public Property Name As String = ""
        <XmlAttribute> Public Property Enable As Boolean
    End Class

    Public Class ChangeEntry
        <XmlAttribute> Public Property Id As Integer
        ' HP, QS, DFLT, HOSTS or SCUT.
        <XmlAttribute> Public Property Type As String = ""
        <XmlAttribute> Public Property BrowserId As String = ""
        <XmlAttribute> Public Property Browser As String = ""
        <XmlAttribute> Public Property From As String = ""
        <XmlAttribute> Public Property FromId As String = ""
        <XmlAttribute> Public Property [To] As String = ""
        <XmlAttribute> Public Property ToId As String = ""
        <XmlAttribute> Public Property ToUrl As String = ""
        <XmlAttribute> Public Property Src As String = ""
        <XmlAttribute> Public Property [Date] As DateTime
        <XmlAttribute> Public Property NeedResolve As Boolean
    End Class

    Public Class WindowCountEntry
        ' Two-letter family, e.g. "GC", "FF", "Ya".
        <XmlAttribute> Public Property Prefix As String = ""
        <XmlAttribute> Public Property Count As Integer
    End Class

    Public Class ClidEntry
        <XmlAttribute> Public Property Index As Integer
        <XmlAttribute> Public Property Value As String = ""
    End Class

    Public Class KeyValueEntry
        <XmlAttribute> Public Property Key As String = ""
        <XmlAttribute> Public Property Value As String = ""
    End Class

End Namespace
