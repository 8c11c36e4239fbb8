/*
 * Holds one customization ID, which is Guid.Empty until a caller assigns another.
 */
using System;

namespace RemoteSupportCommon.Model
{
    public class BlobInfos
    {
        public Guid CustomizationId { get; set; } = Guid.Empty;

        public BlobInfos()
        {
        }
    }
}
