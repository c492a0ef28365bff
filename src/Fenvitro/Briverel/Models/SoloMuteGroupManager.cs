using System.Collections.Generic;
using System.ComponentModel;

namespace Fenvitro.Briverel.Models
{
    /// <summary>
    /// Keeps one group of strips in step: while any member is soloed, every member's soloMode is
    /// on, so the members that are not soloed fall silent; with no solo left, soloMode is off.
    /// </summary>
    public class SoloMuteGroupManager
    {
        private List<SoloMuteFilter> members = new List<SoloMuteFilter>();

        public void Register(SoloMuteFilter filter)
        {
            members.Add(filter);
            filter.PropertyChanged += Member_PropertyChanged;
            updateSoloMode();
        }

        public void Unregister(SoloMuteFilter filter)
        {
            filter.PropertyChanged -= Member_PropertyChanged;
            members.Remove(filter);
            filter.soloMode = false;
            updateSoloMode();
        }

        private void Member_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "solo")
            {
                updateSoloMode();
            }
        }

        private void updateSoloMode()
        {
            bool anySolo = members.Exists(m => m.solo);
            foreach (SoloMuteFilter member in members)
            {
                member.soloMode = anySolo;
            }
        }
    }
}
