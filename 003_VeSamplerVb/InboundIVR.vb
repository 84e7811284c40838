' Answers an inbound call and takes the caller through a fixed sequence: enter up to ten digits,
' hear them read back, record a message, hear the recording, then hear goodbye. All steps run in
' order in RunScript on one voice resource, whose termination and buffer settings change between
' steps. Any exception is logged, and the Finally block always disconnects and disposes the
' channel.
Imports VoiceElements.Client
Imports VoiceElements.Common

Public Class InboundIVR

    Private m_TelephonyServer As TelephonyServer
    Private m_ChannelResource As ChannelResource
    Private m_VoiceResource As VoiceResource
    Private Shared Log As Log = Sampler.Log

    Public Sub New(ByVal telephonyServer As TelephonyServer, ByVal channelResource As ChannelResource)
        m_TelephonyServer = telephonyServer
        m_ChannelResource = channelResource
        m_VoiceResource = channelResource.VoiceResource
        m_VoiceResource.Codec = CType(64, Codec)
        m_VoiceResource.VapFile = "../../english.vap"
        AddHandler m_ChannelResource.Disconnected, AddressOf m_ChannelResource_Disconnected
    End Sub

    ''' <summary>
    ''' Only logs; RunScript does not wait on this event.
    ''' </summary>
    Public Sub m_ChannelResource_Disconnected(ByVal sender As Object, ByVal e As DisconnectedEventArgs)
        Log.Write("Disconnected Event Received")
    End Sub

    Public Sub RunScript()
        Try
            m_ChannelResource.Answer()

            Log.Write("Playing 'PleaseEnter.wav'")
            ' Any key ends the prompt; the buffer is cleared first so earlier key presses are
            ' dropped.
            m_VoiceResource.TerminationDigits = "ANY"
            m_VoiceResource.ClearDigitBuffer = True
            m_VoiceResource.Play("../../PleaseEnter.wav")

            Log.Write("Getting Digits...")
            ' Keeping the buffer lets digits typed over the prompt count; collection ends at 10
            ' digits or on '#'.
            m_VoiceResource.ClearDigitBuffer = False
            m_VoiceResource.MaximumDigits = 10
            m_VoiceResource.TerminationDigits = "#"
            m_VoiceResource.GetDigits()
            Log.Write("Digits Returned: " & m_VoiceResource.DigitBuffer)

            Log.Write("Playing 'YouHaveEntered.wav'")
            m_VoiceResource.ClearDigitBuffer = False
            ' With no termination digits, the read-back, the spoken number and PleaseRecord.wav
            ' all play in full.
            m_VoiceResource.TerminationDigits = ""
            m_VoiceResource.Play("../../YouHaveEntered.wav")

            Log.Write("PlayNumber: " & m_VoiceResource.DigitBuffer)
            m_VoiceResource.PlayNumber(m_VoiceResource.DigitBuffer)

            Log.Write("Playing 'PleaseRecord.wav'")
            m_VoiceResource.Play("../../PleaseRecord.wav")

            Log.Write("Recording '" & m_VoiceResource.DeviceName & ".Recording.wav'")
            ' Any key ends the recording, and this setting stays in force for the playback and
            ' goodbye prompts, so a key press can also cut those short.
            m_VoiceResource.TerminationDigits = "ANY"
            ' The file name includes the device name, so calls on different channels write to
            ' different files.
            m_VoiceResource.Record("../../" & m_VoiceResource.DeviceName & ".Recording.wav")

            Log.Write("Playing '" & m_VoiceResource.DeviceName & ".Recording.wav'")
            m_VoiceResource.Play("../../" & m_VoiceResource.DeviceName & ".Recording.wav")

            Log.Write("Playing 'Goodbye.wav'")
            m_VoiceResource.Play("../../Goodbye.wav")

        Catch ex As ElementsException
            If TypeOf ex Is HangupException Then
                Log.Write("The Caller Hungup!")
            Else
                Log.WriteException(ex, "Script Elements Exception")
            End If
        Catch ex As Exception
            Log.WriteException(ex, "InboundIVR Exception")
        Finally
            ' Disconnect and Dispose are tried separately so a failure in one still lets the other
            ' run, and neither error escapes RunScript.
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
        End Try
    End Sub

End Class
