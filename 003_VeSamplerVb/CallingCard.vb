' Answers an inbound call, collects a number from the caller, reads it back, dials it on a second
' channel, and keeps the two channels joined until either side disconnects. The constructor
' prepares the inbound voice resource and hooks its Disconnected event. RunScript then runs the
' whole call in sequence. Both Disconnected handlers set the same ManualResetEvent, and RunScript
' blocks on that event once the outbound dial is under way. Nested Finally blocks restore routing
' and release the outbound channel first, then the inbound one, however the call ends.
Imports System.Threading
Imports VoiceElements.Client
Imports VoiceElements.Common

Public Class CallingCard

    Private Shared Log As Log = Sampler.Log

    Private m_TelephonyServer As TelephonyServer
    Private m_ChannelResource As ChannelResource
    Private m_VoiceResource As VoiceResource

    Private m_OutboundChannelResource As ChannelResource
    Private m_OutboundVoiceResource As VoiceResource

    ''' <summary>
    ''' Created unset for each instance and never reset, so once either side disconnects, every
    ''' later WaitOne returns at once; one instance serves one call.
    ''' </summary>
    Private m_TerminateCall As ManualResetEvent

    Public Sub New(ByVal telephonyServer As TelephonyServer, ByVal channelResource As ChannelResource)
        m_TerminateCall = New ManualResetEvent(False)

        m_TelephonyServer = telephonyServer
        m_ChannelResource = channelResource
        m_VoiceResource = channelResource.VoiceResource
        m_VoiceResource.Codec = CType(42, Codec)
        m_VoiceResource.VapFile = "../../english.vap"

        AddHandler m_ChannelResource.Disconnected, AddressOf m_ChannelResource_Disconnected
    End Sub

    ''' <summary>
    ''' Releases the WaitOne in RunScript when the caller hangs up, which ends the bridged call.
    ''' </summary>
    Public Sub m_ChannelResource_Disconnected(ByVal sender As Object, ByVal e As DisconnectedEventArgs)
        Log.Write("Disconnected Event Received")
        m_TerminateCall.Set()
    End Sub

    Public Sub RunScript()
        Try
            m_ChannelResource.Answer()

            Log.Write("Playing 'NumberToCall.wav'")
            ' Any key stops the prompt early, and the buffer is cleared first so only digits
            ' pressed from now on count.
            m_VoiceResource.TerminationDigits = "ANY"
            m_VoiceResource.ClearDigitBuffer = True
            m_VoiceResource.Play("../../NumberToCall.wav")

            Log.Write("Getting Digits...")
            ' The buffer is kept, so digits typed over the prompt become the start of the number;
            ' collection stops at 15 digits or on '#'.
            m_VoiceResource.ClearDigitBuffer = False
            m_VoiceResource.MaximumDigits = 15
            m_VoiceResource.TerminationDigits = "#"
            m_VoiceResource.GetDigits()
            Log.Write("Digits Returned: " & m_VoiceResource.DigitBuffer)

            ' The codec is switched for the read-back prompt and the spoken number, then restored
            ' before Dialing.wav.
            m_VoiceResource.Codec = CType(64, Codec)
            Log.Write("Playing 'YouHaveEntered.wav'")
            m_VoiceResource.ClearDigitBuffer = False
            ' With no termination digits, key presses cannot cut the read-back short.
            m_VoiceResource.TerminationDigits = ""
            m_VoiceResource.Play("../../YouHaveEntered.wav")

            Log.Write("PlayNumber: " & m_VoiceResource.DigitBuffer)
            m_VoiceResource.PlayNumber(m_VoiceResource.DigitBuffer)

            m_VoiceResource.Codec = CType(42, Codec)
            Log.Write("Playing 'Dialing.wav'")
            m_VoiceResource.Play("../../Dialing.wav")

            ' The outbound channel is taken before the inner Try, so if GetChannel throws there is
            ' nothing to release and the outer Catch blocks log the error.
            m_OutboundChannelResource = m_TelephonyServer.GetChannel()
            Try
                AddHandler m_OutboundChannelResource.Disconnected, AddressOf OutboundChannelResource_Disconnected
                m_OutboundVoiceResource = m_OutboundChannelResource.VoiceResource

                ' Routing is done before Dial, so the two channels are already joined when the
                ' dialed party answers.
                m_ChannelResource.RouteFull(m_OutboundChannelResource)
                Log.Write("Dialing {0}", m_VoiceResource.DigitBuffer)
                Dim dialResult As DialResult = m_OutboundChannelResource.Dial(m_VoiceResource.DigitBuffer)

                Log.Write("The dial result for {0} was: {1}", m_VoiceResource.DigitBuffer, dialResult)
                ' The four listed results fall through to the wait with the channels still joined;
                ' any other result sets the event so WaitOne returns at once and teardown begins.
                Select Case dialResult
                    Case CType(0, DialResult), CType(3, DialResult), CType(4, DialResult), CType(10, DialResult)
                    Case Else
                        m_TerminateCall.Set()
                End Select

                ' Blocks until either Disconnected handler fires, or returns immediately if the
                ' dial result already set the event.
                m_TerminateCall.WaitOne()
            Finally
                ' Each channel is routed back to its own voice resource before the outbound
                ' channel is disconnected and disposed; an error raised here is handled by the
                ' outer Catch blocks.
                m_ChannelResource.RouteFull(m_VoiceResource)
                m_OutboundChannelResource.RouteFull(m_OutboundVoiceResource)

                m_OutboundChannelResource.Disconnect()
                m_OutboundChannelResource.Dispose()
                m_OutboundChannelResource = Nothing
                m_OutboundVoiceResource = Nothing
            End Try

        Catch ex As ElementsException
            If TypeOf ex Is HangupException Then
                Log.Write("The Caller Hungup!")
            Else
                Log.WriteException(ex, "Script Elements Exception")
            End If
        Catch ex As Exception
            Log.WriteException(ex, "Script Exception")
        Finally
            ' Each cleanup call has its own Try, so a failing Disconnect still lets Dispose run
            ' and neither error escapes RunScript.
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

    ''' <summary>
    ''' Has the same effect as the inbound handler: a hang-up on the dialed side also ends the wait.
    ''' </summary>
    Public Sub OutboundChannelResource_Disconnected(ByVal sender As Object, ByVal e As DisconnectedEventArgs)
        Log.Write("Disconnected Event Received")
        m_TerminateCall.Set()
    End Sub

End Class
