' Stand-in for the browser guard service's part in starting the GUI (Windows only):
'   m3comLib.exe /gui                      shows the settings window
'   m3comLib.exe <DlgId> [Key=Value ...]   shows any other dialog with those pairs
' CoCtrl.ShowDialog starts the GUI the same way.
Imports System.Collections.Generic
Imports System.Diagnostics
Imports System.IO
Imports System.IO.MemoryMappedFiles
Imports System.Runtime.InteropServices
Imports System.Security.Cryptography
Imports System.Text
Imports System.Threading

Namespace m3comLib

    Friend Module Program

        <StructLayout(LayoutKind.Sequential)>
        Private Structure SECURITY_ATTRIBUTES
            Public nLength As Integer
            Public lpSecurityDescriptor As IntPtr
            Public bInheritHandle As Integer
        End Structure

        <DllImport("kernel32.dll", EntryPoint:="CreateEventW", CharSet:=CharSet.Unicode, SetLastError:=True)>
        Private Function CreateEvent(ByRef lpEventAttributes As SECURITY_ATTRIBUTES, bManualReset As Boolean,
                                     bInitialState As Boolean, lpName As String) As IntPtr
        End Function

        <DllImport("kernel32.dll", SetLastError:=True)>
        Private Function WaitForSingleObject(hHandle As IntPtr, dwMilliseconds As UInteger) As UInteger
        End Function

        <DllImport("kernel32.dll", SetLastError:=True)>
        Private Function CloseHandle(hObject As IntPtr) As Boolean
        End Function

        Private _counter As Integer

        Public Function Main(args As String()) As Integer
            If args.Length = 0 Then
                Console.Error.WriteLine("usage: m3comLib.exe /gui | <DlgId> [Key=Value ...]")
                Return 1
            End If
            If args(0) = "/gui" Then
                StartGui("opt", New String() {"ShowSplashScreen=true"})
            Else
                Dim pairs As New List(Of String)(args)
                pairs.RemoveAt(0)
                StartGui(args(0), pairs)
            End If
            Return 0
        End Function

        ' Issues a fresh MagicKey, puts DlgId, MagicKey and the given "Key=Value" pairs into the
        ' shared memory ShowDlgParams-<n>, starts BrowserManagerGUI.exe <n> <event handle> and
        ' waits until the GUI has read them.
        Friend Sub StartGui(dlgId As String, pairs As IEnumerable(Of String))
            Dim keyBytes(15) As Byte
            Using rng As New RNGCryptoServiceProvider()
                rng.GetBytes(keyBytes)
            End Using
            Dim magicKey As String = Convert.ToBase64String(keyBytes)
            Dim statePath As String = State.CurrentPath()
            Dim s As State = State.Load(statePath)
            s.MagicKey = magicKey
            s.Save(statePath)

            Dim text As New StringBuilder()
            text.Append("DlgId=").Append(dlgId).Append(ChrW(0))
            text.Append("MagicKey=").Append(magicKey).Append(ChrW(0))
            For Each pair As String In pairs
                text.Append(pair).Append(ChrW(0))
            Next
            Dim bytes As Byte() = Encoding.Unicode.GetBytes(text.ToString())

            Dim n As Long = CLng(Process.GetCurrentProcess().Id) * 1000 + (Interlocked.Increment(_counter) Mod 1000)
            Dim folder As String = Path.GetDirectoryName(GetType(CoCtrl).Assembly.Location)

            Using map As MemoryMappedFile = MemoryMappedFile.CreateNew("ShowDlgParams-" & n.ToString(), bytes.Length)
                Using view As MemoryMappedViewStream = map.CreateViewStream(0, bytes.Length)
                    view.Write(bytes, 0, bytes.Length)
                End Using

                Dim sa As New SECURITY_ATTRIBUTES With {
                    .nLength = Marshal.SizeOf(GetType(SECURITY_ATTRIBUTES)),
                    .lpSecurityDescriptor = IntPtr.Zero,
                    .bInheritHandle = 1}
                Dim hEvent As IntPtr = CreateEvent(sa, False, False, Nothing)
                If hEvent = IntPtr.Zero Then Throw New System.ComponentModel.Win32Exception()
                Try
                    Dim info As New ProcessStartInfo(Path.Combine(folder, "BrowserManagerGUI.exe"),
                                                     n.ToString() & " " & hEvent.ToInt64().ToString()) With {
                        .UseShellExecute = False,
                        .WorkingDirectory = folder}
                    Using Process.Start(info)
                    End Using
                    WaitForSingleObject(hEvent, 30000UI)
                Finally
                    CloseHandle(hEvent)
                End Try
            End Using
        End Sub

    End Module

End Namespace
