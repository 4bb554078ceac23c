/*
 * Copies text settings between a TextInfo and the first TLOText object in the application's shared
 * TLORoot. TextToTLOText writes into that existing object rather than creating one, and
 * TLOTextToText reads it back; both throw InvalidOperationException when the root holds no
 * TLOText. Alignment maps to the codes "l", "r" and "c", and scrolling overrides alignment with
 * "t" and puts the scroll speed in Divider. The flash speed is packed into the top two bits of the
 * foreground colour.
 */
using System;
using System.Windows;
using TLOEditor.Components.Storage;
using TLOEditor.Components.TLOData;

namespace TLOEditor.Components.DataConverter
{
    internal class TextConverter
    {
        public TLOText TextToTLOText(TextInfo textInfo)
        {
            TLOText tloText = this.GetFirstTLOText();
            if(tloText == null)
            {
                throw new InvalidOperationException("Missing TLOText Element.");
            }

            tloText.Value = textInfo.Text;
            if(textInfo.Alignment == TextInfo.HAlignment.Left)
            {
                tloText.Align = "l";
            }
            if(textInfo.Alignment == TextInfo.HAlignment.Right)
            {
                tloText.Align = "r";
            }
            if(textInfo.Alignment == TextInfo.HAlignment.Center)
            {
                tloText.Align = "c";
            }
            // Checked after alignment so "t" replaces whichever code was just set; when not
            // scrolling, Divider keeps its previous value.
            if(textInfo.Scrolling)
            {
                tloText.Align = "t";
                tloText.Divider = textInfo.ScrollSpeed;
            }

            if(textInfo.Flashing)
            {
                int foreground = tloText.Colors.Fg;
                // Clamps the speed to 3 so it fits two bits, then shifts it into bits 6-7 while
                // keeping the low six colour bits. For example, Fg 0x05 with speed 2 becomes 0x05
                // | 0x80 = 0x85.
                int flashSpeed = textInfo.FlashSpeed > 3 ? 3 : textInfo.FlashSpeed;
                foreground &= 0x3F;
                flashSpeed = (flashSpeed << 6) & 0xC0;
                foreground |= flashSpeed;
                tloText.Colors.Fg = foreground;
            }
            else
            {
                // Clearing bits 6-7 makes the reverse conversion read a flash speed of 0.
                int foreground = tloText.Colors.Fg;
                foreground &= 0x3F;
                tloText.Colors.Fg = foreground;
            }

            return tloText;
        }

        public TLOText GetFirstTLOText()
        {
            TLOText tloText = null;
            TLORoot root = ((App)Application.Current).TLOData;
            if(root.Objects.Count == 0)
            {
                return tloText;
            }

            foreach(TLOGeometry geometry in root.Objects)
            {
                if(geometry is TLOText)
                {
                    tloText = geometry as TLOText;
                    break;
                }
            }

            return tloText;
        }

        public TextInfo TLOTextToText()
        {
            TLOText tloText = this.GetFirstTLOText();
            if(tloText == null)
            {
                throw new InvalidOperationException("Missing TLOText Element.");
            }

            TextInfo textInfo = new TextInfo();
            textInfo.Text = tloText.Value;
            if(tloText.Align == "l")
            {
                textInfo.Alignment = TextInfo.HAlignment.Left;
            }
            else if(tloText.Align == "r")
            {
                textInfo.Alignment = TextInfo.HAlignment.Right;
            }
            else if(tloText.Align == "c")
            {
                textInfo.Alignment = TextInfo.HAlignment.Center;
            }
            else
            {
                // Any other code, "t" included, reads back as Left, so the alignment chosen before
                // scrolling does not survive the round trip.
                textInfo.Alignment = TextInfo.HAlignment.Left;
            }

            textInfo.ScrollSpeed = tloText.Divider;
            textInfo.Scrolling = tloText.Align == "t";

            int flashSpeed = (tloText.Colors.Fg & 0xC0) >> 6;
            // A speed of 0 leaves Flashing false and FlashSpeed at TextInfo's default of 1.
            if(flashSpeed > 0)
            {
                textInfo.Flashing = true;
                textInfo.FlashSpeed = flashSpeed;
            }

            return textInfo;
        }
    }
}
