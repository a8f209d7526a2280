/*
 * Reports an image's pixel width and height, either through NamedPipeFileImage with a 15-second
 * wait or by reading header bytes directly. GetSysImageSize opens the file read-only and chooses a
 * format reader from the first bytes: JPEG, BMP, TIFF, ICO, GIF or PNG. Each reader wraps the same
 * stream in a BinaryReader left open, so the outer using disposes it. Each then seeks to fixed
 * offsets or walks the format's structures. Unknown formats, files under 24 bytes, non-positive
 * sizes and read errors inside the dispatcher give Size.Empty.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    public class ImageSizeHelper
    {
        /// <summary>
        /// Runs the lookup on a task and waits up to 15 seconds. On timeout the shared instance is
        /// disposed, but t.Result still blocks until the task ends and rethrows any failure wrapped
        /// in an AggregateException.
        /// </summary>
        public static System.Windows.Size GetFreeImageSize(string filePath)
        {
            var t = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                return NamedPipeFileImage.Instance.GetImageSize(filePath);
            }, System.Threading.Tasks.TaskCreationOptions.PreferFairness);

            if (!t.Wait(TimeSpan.FromSeconds(15)))
            {
                NamedPipeFileImage.Instance.Dispose();
            }

            return t.Result;
        }

        public static System.Windows.Size GetSysImageSize(string filePath)
        {
            // The stream is closed after parsing; an exception from opening the file is not caught
            // and reaches the caller.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return GetSysImageSize(fileStream);
        }

        private static System.Windows.Size GetSysImageSize(Stream stream)
        {
            try
            {
                // Keeps the fixed-offset reads below, such as PNG's eight bytes at offset 16,
                // inside the stream.
                if (stream.Length < 24) return System.Windows.Size.Empty;

                // ReadHeaderBytes rewinds to 0, so every reader starts at the beginning of the
                // file.
                byte[] header = ReadHeaderBytes(stream, 8);
                if (header[0] == 0xFF && header[1] == 0xD8) return GetJpgSize(stream); // JPG格式
                if (header[0] == 0x42 && header[1] == 0x4D) return GetBmpSize(stream); // BMP格式
                if ((header[0] == 0x49 && header[1] == 0x49 && header[2] == 0x2A && header[3] == 0x00) ||
                    (header[0] == 0x4D && header[1] == 0x4D && header[2] == 0x00 && header[3] == 0x2A)) return GetTiffSize(stream); // TIFF格式
                if (header[0] == 0x00 && header[1] == 0x00 && header[2] == 0x01 && header[3] == 0x00) return GetICOSize(stream); // ICO格式
                if (header[0] == 0x47 && header[1] == 0x49 && header[2] == 0x46 && header[3] == 0x38 && (header[4] == 0x37 || header[4] == 0x39) && header[5] == 0x61) return GetGifSize(stream); // GIF格式
                if (header[0] == 0x89 && header[1] == 0x50 && header[2] == 0x4E && header[3] == 0x47) return GetPngSize(stream); // PNG格式
            }
            catch (Exception)
            {

            }
            return System.Windows.Size.Empty;
        }

        #region 私有方法

        /// <summary>
        /// Allows at most 10 passes, and each pass reads one byte whether or not it is 0xFF, so
        /// files with many segments before the frame header give Empty. Reading past the end throws
        /// EndOfStreamException, which the dispatcher turns into Empty.
        /// </summary>
        private static System.Windows.Size GetJpgSize(Stream stream)
        {
            using (var msReader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                msReader.ReadBytes(2); // 跳过FF D8 标识
                const int maxIterations = 10; // 最多允许10次循环

                int iterationCount = 0;
                while (iterationCount < maxIterations)
                {
                    iterationCount++; // 每次循环都加1
                    if (msReader.ReadByte() == 0xFF) // 开始读取分段标记
                    {
                        byte marker = msReader.ReadByte(); // 读取第二个字节确定分段类型
                        // Frame header markers are 0xC0–0xCF except 0xC4. After the marker come a
                        // 2-byte length and a 1-byte precision, then height and width as
                        // big-endian 16-bit values.
                        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4) // SOF段，解析图片尺寸
                        {
                            msReader.ReadBytes(3); // 跳过精度、高度和宽度标识
                            int height = ReadUInt16BigEndian(msReader); // 获取高度
                            int width = ReadUInt16BigEndian(msReader); // 获取宽度
                            return width > 0 && height > 0 ? new System.Windows.Size(width, height) : System.Windows.Size.Empty;
                        }
                        // 获得标记段的长度并跳过数据区域
                        else if (marker != 0xD8 && marker != 0xD9)
                        {
                            // The segment length counts its own two bytes, hence the skip of
                            // length - 2: a length of 16 skips 14 data bytes.
                            ushort segmentLength = ReadUInt16BigEndian(msReader); // 读取段长度
                            if (segmentLength < 2) // 段长度无效
                                break;
                            msReader.ReadBytes(segmentLength - 2); // 根据分段长度跳过段内容
                        }
                        else if (marker == 0xD9) // 图像结束标记
                        {
                            break;
                        }
                    }
                }
            }
            return System.Windows.Size.Empty;
        }

        private static System.Windows.Size GetPngSize(Stream stream)
        {
            using (var msReader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Offset 16 lies past the 8-byte signature and the IHDR chunk's 4-byte length and
                // 4-byte type, where width and height follow as big-endian Int32 values.
                msReader.BaseStream.Position = 16; // 定位到IHDR块
                int width = ReadBigEndianInt32(msReader);  // 读取宽度
                int height = ReadBigEndianInt32(msReader); // 读取高度
                return width > 0 && height > 0 ? new System.Windows.Size(width, height) : System.Windows.Size.Empty; // 返回尺寸
            }
        }

        private static System.Windows.Size GetGifSize(Stream stream)
        {
            using (var msReader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Offset 6 skips the six-byte signature. BinaryReader reads little-endian,
                // matching how GIF stores the 16-bit width and height.
                msReader.BaseStream.Position = 6; // 直接定位到宽高信息
                int width = msReader.ReadUInt16();  // 读取宽度
                int height = msReader.ReadUInt16(); // 读取高度
                return width > 0 && height > 0 ? new System.Windows.Size(width, height) : System.Windows.Size.Empty; // 返回尺寸
            }
        }

        private static System.Windows.Size GetBmpSize(Stream stream)
        {
            using (var msReader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // The 14-byte file header plus the 4-byte info-header size put width at 18 and
                // height at 22. A negative height fails the positive check and gives Empty.
                msReader.BaseStream.Position = 18; // BMP文件宽高信息开始于第18个字节
                int width = msReader.ReadInt32(); // 读取宽度
                int height = msReader.ReadInt32(); // 读取高度
                return width > 0 && height > 0 ? new System.Windows.Size(width, height) : System.Windows.Size.Empty; // 返回尺寸
            }
        }

        /// <summary>
        /// Checks the byte order and the value 42 in the first four bytes, then seeks to the first
        /// IFD offset stored at 4. It walks the 12-byte entries for tags 256 (width) and 257
        /// (height) and returns as soon as both are positive.
        /// </summary>
        private static System.Windows.Size GetTiffSize(Stream stream)
        {
            using (var msReader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                byte[] tiffType = msReader.ReadBytes(4);

                if (tiffType.Length < 4)
                    return System.Windows.Size.Empty;

                bool isLittleEndian = tiffType[0] == 'I' && tiffType[1] == 'I';
                bool isBigEndian = tiffType[0] == 'M' && tiffType[1] == 'M';

                if (!isLittleEndian && !isBigEndian)
                    return System.Windows.Size.Empty;

                // For big-endian files the two bytes are swapped before conversion, the same rule
                // ReadUShort and ReadUInt apply.
                if ((isLittleEndian ? BitConverter.ToUInt16(tiffType, 2) : BitConverter.ToUInt16(new[] { tiffType[3], tiffType[2] }, 0)) != 42)
                    return System.Windows.Size.Empty;

                msReader.BaseStream.Position = 4;
                uint ifd = ReadUInt(msReader, isLittleEndian);
                msReader.BaseStream.Position = ifd;

                ushort entryCount = ReadUShort(msReader, isLittleEndian);

                int width = 0, height = 0;
                for (int i = 0; i < entryCount; i++)
                {
                    ushort tag = ReadUShort(msReader, isLittleEndian);
                    ushort type = ReadUShort(msReader, isLittleEndian);
                    uint valueCount = ReadUInt(msReader, isLittleEndian);

                    if (tag == 256 || tag == 257)
                    {
                        uint value = 0;
                        // Type 3 stores a 16-bit value in the first half of the 4-byte value
                        // field, so two padding bytes are skipped, and type 4 fills the field. Any
                        // other type is read as an offset and followed, and the position is
                        // restored so the next entry starts where expected.
                        if (type == 3 && valueCount == 1)
                        {
                            value = ReadUShort(msReader, isLittleEndian);
                            msReader.ReadBytes(2);
                        }
                        else if (type == 4 && valueCount == 1)
                        {
                            value = ReadUInt(msReader, isLittleEndian);
                        }
                        else
                        {
                            uint valueOffset = ReadUInt(msReader, isLittleEndian);
                            long currentPosition = msReader.BaseStream.Position;
                            msReader.BaseStream.Position = valueOffset;
                            value = ReadUInt(msReader, isLittleEndian);
                            msReader.BaseStream.Position = currentPosition;
                        }

                        if (tag == 256)
                            width = (int)value;
                        else if (tag == 257)
                            height = (int)value;

                        if (width > 0 && height > 0)
                            return new System.Windows.Size(width, height);
                    }
                    else
                    {
                        // Skips the value field of an unrelated entry, keeping the 12-byte stride.
                        msReader.ReadBytes(4);
                    }
                }
                // Also reached when the IFD holds only one of the two tags.
                return System.Windows.Size.Empty;
            }
        }

        private static System.Windows.Size GetICOSize(Stream stream)
        {
            using (var msReader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Offset 4 holds the image count after the reserved and type fields, and only the
                // first directory entry's width and height bytes are used.
                msReader.BaseStream.Position = 4; // ICO文件中宽高信息开始于第4个字节
                if (msReader.ReadUInt16() <= 0) // 如果图标计数为零
                    return System.Windows.Size.Empty;

                byte width = msReader.ReadByte();  // 读取此图标宽度
                byte height = msReader.ReadByte(); // 读取此图标高度
                msReader.ReadBytes(14); // 跳过无关的ICONDIR部分

                // 当宽度或高度值为零时，设置分辨率为256
                int iWidth = width > 0 ? width : 256;
                int iHeight = height > 0 ? height : 256;
                return new System.Windows.Size(iWidth, iHeight); // 返回尺寸
            }
        }

        // 读取文件头字节
        static byte[] ReadHeaderBytes(Stream stream, int length)
        {
            // Reads 8 bytes; the caller has already checked that the stream is at least 24 bytes
            // long.
            byte[] header = new byte[length];
            stream.Read(header, 0, length);
            stream.Position = 0; // 重置指针
            return header;
        }

        // (适用于PNG)自定义方法读取四位大端序整数
        private static int ReadBigEndianInt32(BinaryReader reader)
        {
            // Reverses the bytes on a little-endian host: 00 00 01 00 gives 256.
            byte[] bigEndianBytes = reader.ReadBytes(4);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(bigEndianBytes);

            return BitConverter.ToInt32(bigEndianBytes, 0);
        }

        // (适用于JPG)自定义方法读取两位无符号短整数
        private static ushort ReadUInt16BigEndian(BinaryReader reader)
        {
            // Two-byte form of ReadBigEndianInt32: 01 E0 gives 480.
            byte[] bigEndianBytes = reader.ReadBytes(2);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(bigEndianBytes);

            return BitConverter.ToUInt16(bigEndianBytes, 0);
        }

        // (适用于Tiff)读取无符号短整数
        private static ushort ReadUShort(BinaryReader reader, bool isLittleEndian)
        {
            // Swaps the bytes for big-endian files before BitConverter reads them in host order,
            // so on a little-endian host 00 2A from a big-endian file gives 42.
            byte[] bytes = reader.ReadBytes(2);

            if (!isLittleEndian)
                return BitConverter.ToUInt16(new byte[] { bytes[1], bytes[0] }, 0);

            return BitConverter.ToUInt16(bytes, 0);
        }

        // (适用于Tiff)读取无符号整数
        private static uint ReadUInt(BinaryReader reader, bool isLittleEndian)
        {
            // Four-byte counterpart of ReadUShort: big-endian 00 00 01 00 gives 256.
            byte[] bytes = reader.ReadBytes(4);

            if (!isLittleEndian)
                return BitConverter.ToUInt32(new byte[] { bytes[3], bytes[2], bytes[1], bytes[0] }, 0);

            return BitConverter.ToUInt32(bytes, 0);
        }

        #endregion
    }
}
