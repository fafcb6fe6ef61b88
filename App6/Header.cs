/*
 * Data types for grouped, received IoT messages: a Header names a group, and each Command under it
 * pairs the received Msg with a prepared reply.
 */
namespace App6
{
    public class Command : Header
    {
        /// <summary>
        /// Declares its own Selected, which hides Header.Selected, so the two are stored apart.
        /// </summary>
        public bool Selected { get; set; }
        public Msg Subscriber { get; set; }
        public Msg Publisher { get; set; }
    }

    public class Header
    {
        public bool Selected { get; set; }
        public bool Expanded { get; set; }
        public string Name { get; set; }
        public int Image { get; set; }
        public int ImageState { get; set; }
        public string Category { get; set; }
        public string Model { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Equality and hash use Name only, so Headers with the same Name are one dictionary key.
        /// </summary>
        public override int GetHashCode()
            => Name == null ? 0 : Name.GetHashCode();

        public override bool Equals(object obj)
            =>  obj is Header && (obj as Header).Name == Name;
    }

    public class Msg
    {
        public string Header { get; set; }
        public string Topic { get; set; }
        public string Body { get; set; }
        public MsgStatus Status { get; set; }
    }
}
