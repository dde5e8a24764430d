using System;

namespace Cyrarix.Tools.PrintTicket
{
    /// <summary>
    /// A transient member is left out when a ticket bundle is written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializationAttribute : Attribute
    {
        public bool Transient { get; set; }
    }
}
