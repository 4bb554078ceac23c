/*
 * Parameter class tagged "Display" with integers NumOfBoards and RefreshRate, both zero after
 * construction; TLOSystem holds one as its Display property.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Display")]
    class TLOSysDisplay
    {
        [TLOParameter("NumOfBoards")]
        public int NumOfBoards { get; set; }

        [TLOParameter("RefreshRate")]
        public int RefreshRate { get; set; }
        

        public TLOSysDisplay()
        {
            NumOfBoards = 0;
            RefreshRate = 0;
        }

    }
}
