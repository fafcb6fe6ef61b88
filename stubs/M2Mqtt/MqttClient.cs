// Stand-in for M2Mqtt (uPLibrary.Networking.M2Mqtt): the members MqttConnection calls, handing on to MQTTnet.
using System;
using System.Buffers;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using MQTTnet;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// Gives M2Mqtt's blocking calls on top of an MQTTnet client. The constructor records the
    /// broker and TLS choice and links MQTTnet's received and disconnected events to M2Mqtt's
    /// events. Connect adds the session and will settings and waits for the result. Subscribe,
    /// unsubscribe and publish each wait for MQTTnet, then raise their event with the packet
    /// identifier.
    /// </summary>
    public enum MqttProtocolVersion { Version_3_1_1 = 0x04 }

    public enum MqttSslProtocols { TLSv1_2 = 4 }

    public class MqttClient
    {
        readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        readonly MqttClientOptionsBuilder options = new MqttClientOptionsBuilder();

        public MqttClient(string brokerHostName, int brokerPort, bool secure, MqttSslProtocols sslProtocol,
            RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            options.WithTcpServer(brokerHostName, brokerPort);
            // The certificate validation and selection callbacks are ignored in this stub, whereas
            // M2Mqtt passes them to the SSL stream it opens.
            if (secure)
                options.WithTlsOptions(o => o.UseTls().WithRevocationMode(X509RevocationMode.NoCheck)
                    .WithSslProtocols(sslProtocol == MqttSslProtocols.TLSv1_2 ? SslProtocols.Tls12 : SslProtocols.None));

            client.ApplicationMessageReceivedAsync += e =>
            {
                var m = e.ApplicationMessage;
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(m.Topic, m.Payload.ToArray(), m.Dup, (byte)m.QualityOfServiceLevel, m.Retain));
                return System.Threading.Tasks.Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected) ConnectionClosed?.Invoke(this, EventArgs.Empty);
                return System.Threading.Tasks.Task.CompletedTask;
            };
        }

        public MqttProtocolVersion ProtocolVersion { get; set; } = MqttProtocolVersion.Version_3_1_1;

        public bool IsConnected => client.IsConnected;

        public event EventHandler ConnectionClosed;
        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;

        public byte Connect(string clientId, string username, string password, bool willRetain, byte willQosLevel, bool willFlag,
            string willTopic, string willMessage, bool cleanSession, ushort keepAlivePeriod)
        {
            options.WithClientId(clientId).WithCredentials(username, password).WithCleanSession(cleanSession)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod))
                .WithProtocolVersion((MQTTnet.Formatter.MqttProtocolVersion)ProtocolVersion);
            if (willFlag)
                options.WithWillTopic(willTopic).WithWillPayload(willMessage).WithWillRetain(willRetain)
                    .WithWillQualityOfServiceLevel((MqttQualityOfServiceLevel)willQosLevel);
            return client.ConnectAsync(options.Build()).GetAwaiter().GetResult().ResultCode switch
            {
                MqttClientConnectResultCode.Success => 0,
                MqttClientConnectResultCode.UnsupportedProtocolVersion => 1,
                MqttClientConnectResultCode.ClientIdentifierNotValid => 2,
                MqttClientConnectResultCode.ServerUnavailable => 3,
                MqttClientConnectResultCode.BadUserNameOrPassword => 4,
                _ => 5,
            };
        }

        public void Disconnect() => client.DisconnectAsync().GetAwaiter().GetResult();

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            var builder = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
                builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            var result = client.SubscribeAsync(builder.Build()).GetAwaiter().GetResult();
            MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(result.PacketIdentifier));
            return result.PacketIdentifier;
        }

        public ushort Unsubscribe(string[] topics)
        {
            var builder = new MqttClientUnsubscribeOptionsBuilder();
            foreach (var topic in topics)
                builder.WithTopicFilter(topic);
            var result = client.UnsubscribeAsync(builder.Build()).GetAwaiter().GetResult();
            MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(result.PacketIdentifier));
            return result.PacketIdentifier;
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            var msg = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(message)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qosLevel).WithRetainFlag(retain).Build();
            var result = client.PublishAsync(msg).GetAwaiter().GetResult();
            var messageId = result.PacketIdentifier ?? 0;
            MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(messageId, result.IsSuccess));
            return messageId;
        }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
    }

    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message, bool dupFlag, byte qosLevel, bool retain)
        {
            Topic = topic; Message = message; DupFlag = dupFlag; QosLevel = qosLevel; Retain = retain;
        }
        public string Topic { get; }
        public byte[] Message { get; }
        public bool DupFlag { get; }
        public byte QosLevel { get; }
        public bool Retain { get; }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
        public MqttMsgPublishedEventArgs(ushort messageId, bool isPublished) { MessageId = messageId; IsPublished = isPublished; }
        public ushort MessageId { get; }
        public bool IsPublished { get; }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public MqttMsgSubscribedEventArgs(ushort messageId) { MessageId = messageId; }
        public ushort MessageId { get; }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public MqttMsgUnsubscribedEventArgs(ushort messageId) { MessageId = messageId; }
        public ushort MessageId { get; }
    }
}
