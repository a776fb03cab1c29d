namespace braroRia.norbeLor
{
    public class solleLor
    {
        /// <summary>
        /// Data to send
        /// </summary>
        public byte[] data;

        /// <summary>
        /// Length of data to send
        /// </summary>
        public int length;

        /// <summary>
        /// Expected response length
        /// </summary>
        public int expectedResponseLength;


        /// <summary>
        /// Only data is allocated. The length fields stay 0 until set, and a negative length
        /// throws.
        /// </summary>
        public solleLor(int length)
        {
            data = new byte[length];
        }

    }
}
