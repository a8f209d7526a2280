namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// Request to the image-decoding helper process: decode the file into the shared memory (Cmd 0).
    /// </summary>
    public class FreeImageDecodeMethod
    {
        public int Cmd { get; set; }

        public int Max_pixel_size { get; set; }

        public string File_path { get; set; }
    }

    /// <summary>
    /// Request to the image-decoding helper process: read the image size (Cmd 1).
    /// </summary>
    public class FreeImageSizeMethod
    {
        public int Cmd { get; set; }

        public string File_path { get; set; }
    }

    /// <summary>
    /// Reply of the image-decoding helper process.
    /// </summary>
    public class FreeImageDecodeResult
    {
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// The decoded pixels carry an alpha channel.
        /// </summary>
        public bool Need_alpha { get; set; }
    }
}
