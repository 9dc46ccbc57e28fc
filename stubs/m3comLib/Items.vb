' Stand-in for the browser guard service: the change, extension and search-engine objects that
' the stand-in CoCtrl hands out. Changes and extensions act on the shared state file.

Namespace m3comLib

    Friend Class CoChange
        Implements IChange

        Private ReadOnly _id As Integer

        Friend Sub New(id As Integer)
            _id = id
        End Sub

        ' The entry as it is in the state file now.
        Private Function Entry(s As State) As ChangeEntry
            Dim e As ChangeEntry = s.FindChange(_id)
            If e Is Nothing Then Throw New InvalidOperationException("No change with id " & _id.ToString())
            Return e
        End Function

        Private Function Current() As ChangeEntry
            Return Entry(State.Load(State.CurrentPath()))
        End Function

        Public ReadOnly Property Id As Integer Implements IChange.Id
            Get
                Return _id
            End Get
        End Property

        Public ReadOnly Property Type As String Implements IChange.Type
            Get
                Return Current().Type
            End Get
        End Property

        Public ReadOnly Property BrowserId As String Implements IChange.BrowserId
            Get
                Return Current().BrowserId
            End Get
        End Property

        Public ReadOnly Property Browser As String Implements IChange.Browser
            Get
                Return Current().Browser
            End Get
        End Property

        Public ReadOnly Property From As String Implements IChange.From
            Get
                Return Current().From
            End Get
        End Property

        Public ReadOnly Property FromId As String Implements IChange.FromId
            Get
                Return Current().FromId
            End Get
        End Property

        Public ReadOnly Property [To] As String Implements IChange.To
            Get
                Return Current().To
            End Get
        End Property

        Public ReadOnly Property ToId As String Implements IChange.ToId
            Get
                Return Current().ToId
            End Get
        End Property

        Public ReadOnly Property ToUrl As String Implements IChange.ToUrl
            Get
                Return Current().ToUrl
            End Get
        End Property

        Public ReadOnly Property Src As String Implements IChange.Src
            Get
                Return Current().Src
            End Get
        End Property

        Public ReadOnly Property [Date] As DateTime Implements IChange.Date
            Get
                Return Current().Date
            End Get
        End Property

        Public ReadOnly Property NeedResolve As Boolean Implements IChange.NeedResolve
            Get
                Return Current().NeedResolve
            End Get
        End Property

        Public Sub Accept() Implements IChange.Accept
            Dim statePath As String = State.CurrentPath()
            Dim s As State = State.Load(statePath)
            Entry(s).NeedResolve = False
            s.Save(statePath)
        End Sub

        ' Resolves the change and puts the browser's value back.
        Public Sub Decline() Implements IChange.Decline
            Dim statePath As String = State.CurrentPath()
            Dim s As State = State.Load(statePath)
            Dim e As ChangeEntry = Entry(s)
            e.NeedResolve = False
            Dim b As BrowserEntry = s.FindBrowser(e.BrowserId)
            Select Case e.Type
                Case "HP"
                    If b IsNot Nothing Then b.HP = e.From
                Case "QS"
                    If b IsNot Nothing Then b.QS = e.FromId
                Case "DFLT"
                    s.DefaultBrowserId = e.FromId
                Case "HOSTS"
                    CoCtrl.WriteLog("Hosts file restored (change " & _id.ToString() & ")")
            End Select
            s.Save(statePath)
        End Sub
    End Class

    Friend Class CoExtension
        Implements IExtension

        Private ReadOnly _browserId As String
        Private ReadOnly _id As String

        Friend Sub New(browserId As String, id As String)
            _browserId = browserId
            _id = id
        End Sub

        Private Shared Function Entry(s As State, browserId As String, id As String) As ExtensionEntry
            Dim b As BrowserEntry = s.FindBrowser(browserId)
            Dim e As ExtensionEntry = If(b Is Nothing, Nothing, b.Extensions.Find(Function(x) x.Id = id))
            If e Is Nothing Then Throw New InvalidOperationException("No extension " & id & " in " & browserId)
            Return e
        End Function

        Public ReadOnly Property Id As String Implements IExtension.Id
            Get
                Return _id
            End Get
        End Property

        Public ReadOnly Property Name As String Implements IExtension.Name
            Get
                Return Entry(State.Load(State.CurrentPath()), _browserId, _id).Name
            End Get
        End Property

        Public Property Enable As Boolean Implements IExtension.Enable
            Get
                Return Entry(State.Load(State.CurrentPath()), _browserId, _id).Enable
            End Get
            Set(value As Boolean)
                Dim statePath As String = State.CurrentPath()
                Dim s As State = State.Load(statePath)
                Entry(s, _browserId, _id).Enable = value
                s.Save(statePath)
            End Set
        End Property
    End Class

    Friend Class CoSearchEngine
        Implements ISearchEngine

        Private ReadOnly _id As String
        Private ReadOnly _name As String

        Friend Sub New(id As String, name As String)
            _id = id
            _name = name
        End Sub

        Public ReadOnly Property Id As String Implements ISearchEngine.Id
            Get
                Return _id
            End Get
        End Property

        Public ReadOnly Property Name As String Implements ISearchEngine.Name
            Get
                Return _name
            End Get
        End Property
    End Class

End Namespace
