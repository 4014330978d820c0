/*
 * Fills one name/value row of account stats. SetName writes a localized, formatted label. SetValue
 * writes the value, then narrows the name label so that it ends 8 units left of the value label.
 */
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Account
{
    public class UIAccountStatsItem: MonoBehaviour
    {
        public dfLabel nameLabel;
        public dfLabel valueLabel;

        public void SetName(LocalizationKey key, params object[] args)
        {
            if(Singleton<QualityManager>.instance.GameQuality > Quality.Lo)
            {
                // Above low quality, the label is padded with dots to 100 characters, which forms
                // a dotted leader up to the value; at low quality no dots are added.
                this.nameLabel.Text = (string.Format(LanguageManager.GetLocalizedString(key), args) + ":").PadRight(100, '.');
            }
            else
            {
                this.nameLabel.Text = string.Format(LanguageManager.GetLocalizedString(key), args) + ":";
            }
        }

        public void SetName(string name)
        {
            this.nameLabel.Text = name;
        }

        public void SetValue(object value, string formatString = "{0}")
        {
            if(value == null)
            {
                // A null value clears the text and leaves the name label's width unchanged.
                this.valueLabel.Text = string.Empty;
                return;
            }

            var labelPadding = 8f;
            this.valueLabel.Text = string.Format(formatString, value);
            this.nameLabel.Width = this.valueLabel.RelativePosition.x - this.nameLabel.RelativePosition.x - labelPadding;
        }
    }
}
