using System.Collections.Generic;

namespace Numerics {
    /// <summary>
    /// What a driver offers: one ChannelInfo per input and per output channel.
    /// </summary>
    internal sealed class DriverCapabilities {
        public List<ChannelInfo> InputChannelInfos = new List<ChannelInfo>();
        public List<ChannelInfo> OutputChannelInfos = new List<ChannelInfo>();
    }
}
