/*
 * Describes the object tree the editor works on. TLORoot holds the display objects, display and
 * page settings, flags and text fields, and TLOText carries a text value with an alignment code,
 * divider, colours and a flag. Most members carry a TLOProperty attribute, some with a name and
 * extra boolean arguments, while TLOText.Name has none. The constructors set each of their own
 * reference-typed members, so none of them starts null.
 */
using System;
using System.Collections.Generic;

namespace TLOEditor.Components.TLOData
{
    [TLOProperty("Root")]
    public class TLORoot
    {
        /// <summary>
        /// TextConverter edits the first TLOText in this list, so the order of objects decides
        /// which text it changes.
        /// </summary>
        [TLOProperty("Objects")]
        public List<TLOGeometry> Objects
        {
            get;
            set;
        }

        [TLOProperty("Layout", true, false)]
        public string Layout
        {
            get;
            set;
        }

        [TLOProperty("Display")]
        public TLODisplay Display
        {
            get;
            set;
        }

        [TLOProperty("Pages")]
        public TLOPages Pages
        {
            get;
            set;
        }

        [TLOProperty("More")]
        public bool MoreProperties
        {
            get;
            set;
        }

        [TLOProperty("LdDefs")]
        public bool LoadDefaults
        {
            get;
            set;
        }

        [TLOProperty("Run")]
        public bool Run
        {
            get;
            set;
        }

        [TLOProperty("Time", true, false)]
        public string Time
        {
            get;
            set;
        }

        [TLOProperty("Date", true, false)]
        public string Date
        {
            get;
            set;
        }

        [TLOProperty("Info")]
        public string Info
        {
            get; set;
        }

        [TLOProperty("Version", true, false)]
        public string Version
        {
            get;
            set;
        }

        public TLORoot()
        {
            this.Objects = new List<TLOGeometry>();
            this.Display = new TLODisplay();
            this.Pages = new TLOPages();
            this.Layout = "";
            this.Version = "";
            this.Time = "";
            this.Date = "";
            this.Info = "";
        }
    }

    [TLOProperty("", true)]
    internal class TLOText : TLOGeometry, ITLONameable
    {
        [TLOProperty("Value", true, false)]
        public string Value
        {
            get;
            set;
        }

        [TLOProperty]
        public string Align
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the scroll speed when Align is "t".
        /// </summary>
        [TLOProperty("Divider")]
        public int Divider
        {
            get;
            set;
        }

        /// <summary>
        /// TextConverter packs a flash speed into bits 6-7 of Colors.Fg, leaving bits 0-5 for the
        /// colour.
        /// </summary>
        [TLOProperty]
        public TLOColors Colors
        {
            get;
            set;
        }

        [TLOProperty("PFlag")]
        public bool PFlag
        {
            get;
            set;
        }

        public string Name { get; set; }

        public TLOText()
        {
            // Starts left-aligned; TextConverter reads "l", "r", "c" and "t" from here, with "t"
            // meaning scrolling.
            this.Align = "l";
            this.Value = "";
            this.Colors = new TLOColors();
            this.Name = "";
        }
    }
}
