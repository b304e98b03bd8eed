/*
 * Renders text as a QR code and returns it as a JPEG data URI that can be used directly as an
 * image source. A private helper converts a bitmap to PNG bytes instead.
 */
using System;
using System.Net.WebSockets;
using Microsoft.AspNetCore.Http;
using System.IO;
using QRCoder;

namespace Auth.API.Helpers
{
    public static class QRCodeHelper
    {
        public static string GenerateQRCode(string qrText)
        {
            using var qrGenerator = new QRCodeGenerator();
            // Error correction level Q lets the code still be read with roughly a quarter of it
            // damaged.
            using var qrCodeData = qrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.Q);
            using var qrCode = new QRCode(qrCodeData);
            // Each module, including the quiet-zone border, is drawn 20 pixels wide, so the image
            // size grows with the length of the text.
            using var qrBitmap = qrCode.GetGraphic(20);

            using var ms = new MemoryStream();
            // The bytes are JPEG to match the MIME type written into the data URI; changing one
            // requires changing the other.
            qrBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

            byte[] byteImage = ms.ToArray();

            // string of the image
            var imgString = Convert.ToBase64String(byteImage);

            var imageData = $"data:image/jpeg;base64,{imgString}";   

            return imageData;
        }

        private static byte[] BitmapToBytes(System.Drawing.Bitmap img)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
