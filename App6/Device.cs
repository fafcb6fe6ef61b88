/*
 * Declares the shared data shapes used by the device code. One interface hands an incoming
 * message, either as JSON text or as MQTT-style publish fields, to a forwarder that answers with a
 * SubscriberType. Three small enums give message and model states, and four property-only classes
 * describe a device, its model, one model component and the values needed to provision a device.
 */
namespace App6
{
    public interface IForwardMessage
    {
        SubscriberType ForwardMessage(string jsontext);
        /// <summary>
        /// The duplicate flag, QoS level and retain flag arrive as separate arguments next to the
        /// raw payload bytes.
        /// </summary>
        SubscriberType ForwardMessage(string timestamp, string topic, byte[] message, bool dupFlag, byte qosLevel, bool retain);
    }

    public enum SubscriberType { None, Twin, Methods, Messages }

    public enum MsgStatus { Inprocess, Replied, Aborted }

    public enum ModelState { None, Assigned }

    public class Device
    {
        public string Id { get; set; }
        public string ConnectionString { get; set; }
        public string ConnectionScan { get; set; }
        public string ApiToken { get; set; }
        public ModelInfo ModelInfo { get; set; }
    }

    public class ModelInfo
    {
        public string ModelId { get; set; }
        public string DisplayName { get; set; }
        public string AllComponents { get; set; }
        public string Show { get; set; }
        /// <summary>
        /// Holds a single component out of the model, apart from the AllComponents text.
        /// </summary>
        public ComponentInfo SelectedComponent { get; set; }
    }

    public class ComponentInfo
    {
        public string Name { get; set; }
        public string Commands { get; set; }
        public string ReadOnlyProperties { get; set; }
        public string WriteableProperties { get; set; }
        public string Telemetry { get; set; }
        public string TelemetryTopic { get; set; }
    }

    public class ConnectInfo
    {
        public string ScopeId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceKey { get; set; }
        public string ModelId { get; set; }
    }
}
