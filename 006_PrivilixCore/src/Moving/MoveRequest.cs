using System;

namespace Privilix.Core.Moving
{
    /// <summary>
    /// Represents an internal request to move a virtual machine to a new folder.
    /// </summary>
    public sealed record MoveRequest
    {
        /// <summary>
        /// Gets the unique resource identifier of the virtual machine.
        /// </summary>
        public required Guid VmId { get; init; }

        /// <summary>
        /// Gets the destination folder path where the VM files should be transferred.
        /// </summary>
        public required string DestinationFolder { get; init; }

        /// <summary>
        /// Gets the strategy method used to copy the files.
        /// </summary>
        public MoveMethod Method { get; init; }
    }
}
