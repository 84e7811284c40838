' Places an outbound call and, when it connects, sends a TIFF document as a fax over the same
' channel. The constructor takes its own channel from the server, so each instance owns one
' channel for one fax. RunScript dials, obtains a fax resource, and sends the file while
' fr_FaxStatus logs progress events. It then releases the fax resource before the channel. Its
' Finally block always ends by calling OutboundFaxUI.SignalUnlock with this instance, including
' when the dial result stops the script or an error is caught.
Imports VoiceElements.Client
Imports VoiceElements.Common

Public Class OutboundFax

    Private m_TelephonyServer As TelephonyServer
    Private m_ChannelResource As ChannelResource
    Private m_VoiceResource As VoiceResource
    Private m_NumberToCall As String
    Private Shared Log As Log = Sampler.Log

    Public Sub New(ByVal telephonyServer As TelephonyServer, ByVal numberToCall As String)
        m_TelephonyServer = telephonyServer
        m_NumberToCall = numberToCall
        ' The channel is acquired here rather than in RunScript, so a GetChannel failure reaches
        ' the code that constructs the object.
        m_ChannelResource = m_TelephonyServer.GetChannel()
        m_VoiceResource = m_ChannelResource.VoiceResource
        m_VoiceResource.Codec = Codec.MuLaw
        m_VoiceResource.VapFile = "../../english.vap"
        AddHandler m_ChannelResource.Disconnected, AddressOf m_ChannelResource_Disconnected
    End Sub

    ''' <summary>
    ''' Handles FaxStatus while status events are enabled during Send. If the sender is not a
    ''' FaxResource, only the channel line is skipped and the event fields are still logged.
    ''' </summary>
    Public Sub fr_FaxStatus(ByVal sender As Object, ByVal e As FaxStatusEventArgs)
        Dim source As FaxResource = TryCast(sender, FaxResource)
        If Not source Is Nothing Then
            Log.Write("FaxStatus Event On Channel: {0}", source.DeviceName)
        End If
        Log.Write("FaxStatus Duration: {0}", e.Duration)
        Log.Write("FaxStatus Pages Transferred: {0}", e.PagesTransferred)
        Log.Write("FaxStatus Remote CSID: {0}", e.RemoteCSID)
        Log.Write("FaxStatus ECM: {0}", e.FaxEcmMode)
    End Sub

    Public Sub m_ChannelResource_Disconnected(ByVal sender As Object, ByVal e As DisconnectedEventArgs)
        Log.Write("Disconnected Event Received")
    End Sub

    Public Sub RunScript()
        ' Fallback name for the closing log line, kept if reading DeviceName fails in the Finally
        ' block.
        Dim str As String = "Unavailable"
        Try
            Sampler.Log.Write("Outbound Fax Script Starting")
            Log.Write("Dialing {0}", m_NumberToCall)
            m_ChannelResource.OriginatingPhoneNumber = "8005550100"
            m_ChannelResource.CallProgress = CallProgress.Wait_for_Dial_Tone
            Dim result As DialResult = m_ChannelResource.Dial(m_NumberToCall)
            Log.Write("The dial result for {0} was: {1}", m_NumberToCall, result)
            ' Only the four listed results go on to the fax. Any other result returns, and the
            ' Finally block still runs cleanup and the unlock.
            Select Case result
                Case DialResult.Connected, DialResult.HumanDetected, DialResult.MachineDetected, DialResult.Successful
                Case Else
                    Return
            End Select

            Dim faxResource As FaxResource = m_ChannelResource.GetFaxResource()
            ' With no fax resource, the party on the line hears a spoken message instead, and the
            ' script goes straight to cleanup.
            If faxResource Is Nothing Then
                m_ChannelResource.VoiceResource.PlayTTS("No Fax Resources Available.")
            Else
                Try
                    Log.WriteWithId(m_ChannelResource.DeviceName, "Received Fax Resource: {0}", faxResource.DeviceName)
                    faxResource.CalledSubscriberId = Nothing
                    faxResource.CoverPage = Nothing
                    faxResource.TransmittingSubscriberId = "VELEMENTS"
                    ' The handler is attached before status events are enabled and removed in the
                    ' inner Finally, so it is detached again after every send attempt, whether it
                    ' succeeds or throws.
                    AddHandler m_ChannelResource.FaxResource.FaxStatus, AddressOf fr_FaxStatus
                    faxResource.EnableFaxStatusEvents = True
                    Log.Write("Sending Fax.")
                    ' Send is called synchronously, so the logging that follows runs only after it
                    ' returns.
                    faxResource.Send("../../Sample Test Fax.tif")
                    Log.WriteWithId(m_ChannelResource.DeviceName, "CalledSubscriberId Is: {0}", m_ChannelResource.FaxResource.CalledSubscriberId)
                    Log.WriteWithId(m_ChannelResource.DeviceName, "TransmittingSubscriberId Is: {0}", m_ChannelResource.FaxResource.TransmittingSubscriberId)
                    Log.WriteWithId(m_ChannelResource.DeviceName, "PageCount Is: {0}", m_ChannelResource.FaxResource.PageCount)
                    Log.WriteWithId(m_ChannelResource.DeviceName, "FaxResult Is: {0}", m_ChannelResource.FaxResource.FaxResult)
                    Log.WriteWithId(m_ChannelResource.DeviceName, "PhaseEStatus Is: {0}", m_ChannelResource.FaxResource.PhaseEStatus)
                Finally
                    ' The fax resource is released here, before the outer Finally disconnects and
                    ' disposes the channel it came from.
                    faxResource.EnableFaxStatusEvents = False
                    RemoveHandler m_ChannelResource.FaxResource.FaxStatus, AddressOf fr_FaxStatus
                    faxResource.Dispose()
                End Try
            End If

        Catch ex As ElementsException
            If TypeOf ex Is HangupException Then
                Log.Write("The Caller Hungup!")
            Else
                Log.WriteException(ex, "Script Elements Exception")
            End If
        Catch ex As Exception
            Log.WriteException(ex, "Script General Exception")
        Finally
            Try
                ' The device name is read before the channel is disposed and cleared, because the
                ' closing log line needs it afterwards.
                str = m_ChannelResource.DeviceName
            Catch ex As Exception
                Log.WriteException(ex, "VE Command Failure In Finally Block")
            End Try
            Try
                m_ChannelResource.Disconnect()
            Catch ex As Exception
                Log.WriteException(ex, "VE Command Failure In Finally Block")
            End Try
            Try
                m_ChannelResource.Dispose()
            Catch ex As Exception
                Log.WriteException(ex, "VE Command Failure In Finally Block")
            End Try
            m_ChannelResource = Nothing
            m_VoiceResource = Nothing
            m_TelephonyServer = Nothing
            Log.WriteWithId(str, "Outbound Fax Script Finished")
            ' Called last, after the channel is released, on every exit path including the early
            ' Return.
            OutboundFaxUI.SignalUnlock(Me)
        End Try
    End Sub

End Class
