using System.ComponentModel;

namespace Fenvitro.Briverel.Models
{
    /// <summary>
    /// One entry of a config's audio inputs or outputs: the channel number (-1 for none), the name
    /// shown in the channel combo boxes, and whether the current driver has that channel.
    /// </summary>
    public class AudioIODescriptor : INotifyPropertyChanged
    {
        public int number
        {
            get { return _number; }
            set { _number = value; NotifyPropertyChanged("number"); }
        }
        private int _number = -1;

        public string name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("name"); }
        }
        private string _name;

        public bool validity
        {
            get { return _validity; }
            set { _validity = value; NotifyPropertyChanged("validity"); }
        }
        private bool _validity;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
