/*
 * Manages one MQTT connection from a device to Azure IoT Hub, using TLS 1.2 and MQTT 3.1.1. The
 * client is held in a static property, so every instance and the static send methods share
 * whichever connection was created last. CreateMqttConnection drops any live connection and builds
 * a new client. It relays the library's events to static events, connects with a will message,
 * then subscribes to cloud-to-device messages, direct methods, twin responses and desired-property
 * patches. Sending needs a prior successful CreateMqttConnection, and failures are reported
 * through events instead of being thrown.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

using Newtonsoft.Json;


namespace App6
{
    public class MqttConnection
    {
        /// <summary>
        /// Null until the first CreateMqttConnection call; each later call replaces it for all
        /// callers.
        /// </summary>
        static MqttClient Client { get; set; }


        /// <summary>
        /// The "{0}" in the topic templates is filled with the client id at connect time.
        /// </summary>
        public MqttConnection(int port = 8883)
        {
            Port = port;
            willMessage = "{\"msg\":\"WillMessage from the IoT Hub tester\"}";
            willTopicFormat = "devices/{0}/messages/events/willmessage=disconnected";

            topicMessages = "devices/{0}/messages/devicebound/#";
            topicMethods = "$iothub/methods/POST/#";
            topicTwinRes = "$iothub/twin/res/#";
            topicTwinPatch = "$iothub/twin/PATCH/properties/desired/#";
        }


        public async Task CreateMqttConnection(string hostname, string clientId, string username, string password)
        {
            try
            {
                if (Client != null && Client.IsConnected) // Delete all currently subscriptions at the moment
                {
                    await UnSubscribeAllTopics();
                    Client.Disconnect();
                }

                // The true flag turns on TLS; the two null arguments leave certificate validation
                // and selection to the defaults.
                Client = new MqttClient(hostname, Port, true, MqttSslProtocols.TLSv1_2, null, null);

                Client.ProtocolVersion = MqttProtocolVersion.Version_3_1_1;

                // The handler reads Client when it fires, so it reports the current client, not
                // necessarily the one that closed.
                Client.ConnectionClosed += (sender, args) => { OnDisconnected?.Invoke(sender, Client); };
                Client.MqttMsgPublishReceived += (sender, args) => { OnMessageReceived?.Invoke(sender, args); };
                Client.MqttMsgPublished += (sender, args) => { OnPublishedReceived?.Invoke(sender, args); };
                Client.MqttMsgSubscribed += (sender, args) => { OnSubscribedReceived?.Invoke(sender, args); };
                Client.MqttMsgUnsubscribed += (sender, args) => { OnUnsubscribedReceived?.Invoke(sender, args); };

                // Will message at QoS 1, not retained, with a persistent session and a 300-second
                // keep-alive; clientId "dev1" gives will topic
                // "devices/dev1/messages/events/willmessage=disconnected".
                byte conCode = Client.Connect(clientId, username, password, false, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, true, String.Format(willTopicFormat, clientId), willMessage, false, 300);

                string[] _topics = new string[] { String.Format(topicMessages, clientId) };
                // The QoS array needs one entry per topic, here one.
                ushort subCode = Client.Subscribe(_topics, new byte[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });

                _topics = new string[] { topicMethods, topicTwinRes, topicTwinPatch };
                // Three topics, so three QoS entries.
                subCode = Client.Subscribe(_topics, new byte[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });


                // Reached only when nothing above threw; otherwise the catch raises
                // OnErrorAtCreateConnection.
                OnConnected?.Invoke(this, Client);
                await Task.CompletedTask;
            }
            catch (Exception exc) { OnErrorAtCreateConnection?.Invoke(this, exc); }
        }

        /// <summary>
        /// False when no client has been created yet.
        /// </summary>
        public static bool IsConnected => Client?.IsConnected ?? false;


        public static async Task SendMessageToTopic(string topic, string message, bool bThrow = false)
        {
            try
            {
                if (Client == null || !Client.IsConnected)
                {
                    // This exception is caught by the catch below and goes to OnErrorAtSending, so
                    // the caller never receives it.
                    if (bThrow) throw new NullReferenceException("The Device is not connected.");
                    return;
                }


                Client.Publish(topic, Encoding.UTF8.GetBytes(message), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            }
            catch (Exception exc) { OnErrorAtSending?.Invoke(Client, exc); }
            await Task.CompletedTask;
        }

        /// <summary>
        /// The reply comes on the $iothub/twin/res topic subscribed at connect and carries the same
        /// request id; requestId 5 publishes "{}" to "$iothub/twin/GET/?$rid=5".
        /// </summary>
        public static async Task SendMessageToGetTheDeviceTwin(int requestId, bool bThrow = false)
            => await SendMessageToTopic($"$iothub/twin/GET/?$rid={requestId}", "{}", bThrow);


        public readonly int Port;
        readonly string willTopicFormat;   // devices/{device-id}/messages/events/willmessage
        readonly string willMessage;


        readonly string topicMessages;
        readonly string topicMethods;

        readonly string topicTwinRes;
        readonly string topicTwinPatch;


        /// <summary>
        /// Static, so subscribers get events from every connection created by any instance.
        /// </summary>
        public static event EventHandler<MqttClient> OnConnected;

        public static event EventHandler<MqttMsgPublishEventArgs> OnMessageReceived;
        public static event EventHandler<MqttClient> OnDisconnected;

        public static event EventHandler<Exception> OnErrorAtSending;
        public static event EventHandler<Exception> OnErrorAtCreateConnection;

        // after topics subscribed - MqttMsgSubscribedEventArgs(messageId, grantedQoSlevel)
        public static event EventHandler<MqttMsgSubscribedEventArgs> OnSubscribedReceived;

        // after message is published to topic - Mqtt-Message-PublishedEventArgs(messageId, isPublished);
        public static event EventHandler<MqttMsgPublishedEventArgs> OnPublishedReceived;

        // after topics unsubscribed - MqttMsgUnsubscribedEventArgs(messageid, grantedQoSlevel);
        public static event EventHandler<MqttMsgUnsubscribedEventArgs> OnUnsubscribedReceived;


        public async Task UnSubscribeFromTopics(params string[] topics)
        {
            // Needs Client to be non-null, meaning CreateMqttConnection must have run first.
            Client.Unsubscribe(topics);
            await Task.CompletedTask;
        }
        public async Task UnSubscribeAllTopics()
        {
            Client.Unsubscribe(new string[] { topicMessages, topicMethods, topicTwinRes, topicTwinPatch });
            await Task.CompletedTask;
        }
    }
}
