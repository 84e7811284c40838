' Dials a number on its own channel and plays one of two messages, depending on whether a person
' or a machine answers. The caller fills the public fields before RunScript. RunScript dials,
' picks the message from the dial result, then always disconnects, disposes and calls
' OutboundIVRUI.SignalUnlock with this instance.
Imports VoiceElements.Client
Imports VoiceElements.Common

Public Class OutboundIVR

    Private m_TelephonyServer As TelephonyServer
    Private m_ChannelResource As ChannelResource
    Private m_VoiceResource As VoiceResource
    Private Shared Log As Log = Sampler.Log

    ''' <summary>
    ''' Set by the caller before RunScript: the paths played for a person or a machine, and the
    ''' number to dial.
    ''' </summary>
    Public HumanMessage As String = Nothing
    Public MachineMessage As String = Nothing
    Public NumberToCall As String = Nothing

    Public Sub New(ByVal telephonyServer As TelephonyServer)
        m_TelephonyServer = telephonyServer
        ' Each instance takes its own channel at construction and releases it when RunScript
        ' finishes.
        m_ChannelResource = m_TelephonyServer.GetChannel()
        m_VoiceResource = m_ChannelResource.VoiceResource
        m_VoiceResource.Codec = Codec.MuLaw
        m_VoiceResource.VapFile = "../../english.vap"
        AddHandler m_ChannelResource.Disconnected, AddressOf m_ChannelResource_Disconnected
    End Sub

    Public Sub m_ChannelResource_Disconnected(ByVal sender As Object, ByVal e As DisconnectedEventArgs)
        Log.Write("Disconnected Event Received")
    End Sub

    Public Sub RunScript()
        Dim str As String = "Unavailable"
        Try
            Log.Write("Outbound IVR Script Starting")
            Log.Write("Dialing {0}", NumberToCall)
            m_ChannelResource.OriginatingPhoneNumber = "8005550100"
            m_ChannelResource.CallProgress = CallProgress.Wait_for_Dial_Tone
            Dim result As DialResult = m_ChannelResource.Dial(NumberToCall)
            Log.Write("The dial result for {0} was: {1}", NumberToCall, result)

            ' Connected is handled like HumanDetected, and a machine hears MachineMessage only
            ' when one was set. Any other result plays nothing and goes straight to cleanup.
            Select Case result
                Case DialResult.HumanDetected, DialResult.Connected
                    Log.Write("Playing '{0}'", HumanMessage)
                    m_VoiceResource.Play(HumanMessage)

                Case DialResult.MachineDetected
                    If Not MachineMessage Is Nothing Then
                        Log.Write("Playing '{0}'", MachineMessage)
                        m_VoiceResource.Play(MachineMessage)
                    End If
            End Select

        Catch ex As ElementsException
            If TypeOf ex Is HangupException Then
                Log.Write("The Called Party Hungup!")
            Else
                Log.WriteException(ex, "Script Elements Exception")
            End If
        Catch ex As Exception
            Log.WriteException(ex, "Script General Exception")
        Finally
            ' DeviceName is captured before the channel is disposed, for the closing log line; if
            ' that read fails, the name stays 'Unavailable'.
            Try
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
            Log.WriteWithId(str, "Outbound IVR Script Finished")
            ' Runs last on every exit path, after the channel is released.
            OutboundIVRUI.SignalUnlock(Me)
        End Try
    End Sub

End Class
