/*
 * Holds a job's sent data and its response as two strings fixed by the constructor.
 */
namespace TLOEditor.Communication
{
    class DecodedComJob
    {
        public string Data { get; private set; }

        public string Response { get; private set; }

        public DecodedComJob(string data, string response)
        {
            Data = data;
            Response = response;
        }
    }
}
