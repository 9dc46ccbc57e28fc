' Stand-in for the browser guard service's COM library m3comLib: the interfaces the GUI calls,
' with the service's own shapes. The service itself is not part of this repository.
Imports System.Runtime.InteropServices

Namespace m3comLib

    <ComImport, Guid("AFAB504C-66F9-42D6-A6EF-E8F6926A9F46")>
    Public Interface ICtrl
        Sub Authorize(key As String)
        Sub Log(text As String)
        Sub ShowDialog(dlgId As String, hwnd As Integer)
        WriteOnly Property WriteStrategy As String
        Sub StartBrowsers()
        ReadOnly Property DistrLocale As String
        ReadOnly Property RawClid(n As Integer) As String
        ReadOnly Property ChangeCount As Integer
        ReadOnly Property Change(index As Integer) As IChange
        ReadOnly Property HostName(url As String) As String
        ReadOnly Property HostToGuard(url As String) As String
        ReadOnly Property IsBmExtensionInstalled(browserId As String) As Boolean
        ReadOnly Property IsBmExtensionEnabled(browserId As String) As Boolean
        ReadOnly Property ExtensionCount(browserId As String) As Integer
        ReadOnly Property Extension(browserId As String, index As Integer) As IExtension
        ReadOnly Property BrowserWindowCount(prefix As String) As Integer
        ReadOnly Property PathToBrowser(browserId As String) As String
        Property HP(browserId As String) As String
        Property QS(browserId As String) As String
        Property Protect(id As String) As String
        Property TrayIcon As Boolean
        Property AutoRun As Boolean
        ReadOnly Property IsWin8 As Boolean
        ReadOnly Property DefaultBrowserId As String
        Sub SetDefaultBrowserById(browserId As String)
        WriteOnly Property DefaultBrowser As String
        ReadOnly Property TranslatedItem(key As String) As String
        Sub FixShortcuts(path As String)
        ReadOnly Property BrowserCount As Integer
        ReadOnly Property BrowserId(index As Integer) As String
        ReadOnly Property BrowserName(browserId As String) As String
        ReadOnly Property SearchEngineCount(browserId As String) As Integer
        ReadOnly Property SearchEngine(browserId As String, index As Integer) As ISearchEngine
    End Interface

    <ComImport, Guid("55B6D9F5-C0C6-4262-AAC2-1B6767CF8F00")>
    Public Interface IChange
        ReadOnly Property Id As Integer
        ReadOnly Property Type As String
        ReadOnly Property BrowserId As String
        ReadOnly Property Browser As String
        ReadOnly Property From As String
        ReadOnly Property FromId As String
        ReadOnly Property [To] As String
        ReadOnly Property ToId As String
        ReadOnly Property ToUrl As String
        ReadOnly Property Src As String
        ReadOnly Property [Date] As DateTime
        ReadOnly Property NeedResolve As Boolean
        Sub Accept()
        Sub Decline()
    End Interface

    <ComImport, Guid("E279FF27-8C38-4125-9031-076C267F294F")>
    Public Interface IExtension
        ReadOnly Property Id As String
        ReadOnly Property Name As String
        Property Enable As Boolean
    End Interface

    <ComImport, Guid("290D8D81-C838-422D-BFDE-E267F07C244E")>
    Public Interface ISearchEngine
        ReadOnly Property Id As String
        ReadOnly Property Name As String
    End Interface

End Namespace
