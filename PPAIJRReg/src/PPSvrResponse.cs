/*
 * Holds the fields parsed from a decoded server reply; Clear resets the code to 0 and the text
 * fields to empty strings.
 */
namespace PPAIJRReg
{
    public class PPSvrResponse
    {
        public int Code { get; set; }
        public string ActCode { get; set; }
        public string Hwid { get; set; }
        public string AcDate { get; set; }

        public void Clear()
        {
            Code = 0;
            ActCode = string.Empty;
            Hwid = string.Empty;
            AcDate = string.Empty;
        }
    }
}
