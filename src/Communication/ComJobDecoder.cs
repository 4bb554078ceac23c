/*
 * Turns a finished job's sent and received bytes into text with a chosen code page and pairs them
 * in a DecodedComJob.
 */
using System.Text;

namespace TLOEditor.Communication
{
    internal class ComJobDecoder
    {
        public static DecodedComJob DecodeComJob(MultiEotResponseComJob comJob, string eot, int codePage)
        {
            // TrimEnd strips any trailing run of the eot characters in any order, not just one
            // copy of the marker.
            string cmd = Encoding.GetEncoding(codePage).GetString(comJob.Data).TrimEnd(eot.ToCharArray());
            byte[] detEot = comJob.DetectedEot;
            string response = "";
            // Drops the DetectedEot length from the end of the reply. For example, 7 response
            // bytes with a 2-byte marker decode the first 5, and a reply shorter than the marker
            // decodes to an empty string.
            if (comJob.Response.Length - detEot.Length >= 0)
            {
                response =
                    Encoding.GetEncoding(codePage).GetString(comJob.Response, 0, comJob.Response.Length - detEot.Length);
            }

            return new DecodedComJob(cmd, response);
        }

        public static DecodedComJob DecodeComJob(TLOPropertyComJob comJob)
        {
            string cmd = Encoding.GetEncoding(comJob.CodePage).GetString(comJob.Data);
            string response = Encoding.GetEncoding(comJob.CodePage).GetString(comJob.Response);
            return new DecodedComJob(cmd, response);
        }
    }
}
