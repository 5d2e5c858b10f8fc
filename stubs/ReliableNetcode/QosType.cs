// Stand-in for ReliableNetcode's QosType (the library is not served by NuGet): the delivery guarantee of a message, one channel each.
namespace ReliableNetcode
{
    public enum QosType : byte
    {
        /// <summary>Resent until acknowledged, delivered in any order, once.</summary>
        Reliable = 0,
        /// <summary>Resent until acknowledged, delivered once in the order sent.</summary>
        ReliableOrdered = 1,
        /// <summary>Sent twice, delivered at most once; may be lost.</summary>
        SemiReliable = 2,
        /// <summary>Sent once; a message older than one already delivered is dropped.</summary>
        SequencedOverOrdered = 3,
        /// <summary>Sent once; may be lost.</summary>
        Unreliable = 4
    }
}
