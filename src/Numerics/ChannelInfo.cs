/*
 * Holds one audio channel's description: its number, whether it is an input, whether it is active,
 * its group, its sample type and its name. Each property reads and writes its own private field,
 * with no checks and no change notice.
 */
using System.Windows;

using Fenvitro.Briverel.StreamService;

namespace Numerics {
    internal sealed class ChannelInfo {
        public int channel {
            get {return _channel;}
            set {_channel=value;}
        }
        private int _channel;
        public bool isInput {
            get {return _isInput;}
            set {_isInput=value;}
        }
        private bool _isInput;
        public bool isActive {
            get {return _isActive;}
            set {_isActive=value;}
        }
        private bool _isActive;
        public int channelGroup {
            get {return _channelGroup;}
            set {_channelGroup=value;}
        }
        private int _channelGroup;
        public AsioSampleType type {
            get {return _type;}
            set {_type=value;}
        }
        private AsioSampleType _type;
        public string name {
            get {return _name;}
            set {_name=value;}
        }
        private string _name;
    }
}
