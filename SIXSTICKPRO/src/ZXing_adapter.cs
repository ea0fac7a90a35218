using ZXing;

namespace SIXSTICKPRO
{
    /// <summary>
    /// 用 ZXing.Net 识别图中的二维码，返回各个码的文字
    /// </summary>
    class ZXing_adapter
    {
        BarcodeReader reader = new BarcodeReader { AutoRotate = true, Options = { TryHarder = true, PossibleFormats = new[] { BarcodeFormat.QR_CODE } } };

        public string[] DecodeQRCodes(Bitmap bitmap)
        {
            Result[] results = reader.DecodeMultiple(bitmap);
            return results == null ? new string[0] : results.Select(r => r.Text).ToArray();
        }
    }
}
