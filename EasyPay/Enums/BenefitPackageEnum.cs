namespace EasyPay.Enums
{
    /// <summary>
    /// 会员权益分类
    /// </summary>
    public enum BenefitPackageEnum
    {
        PDFToFile,
        FileToPdf,
        PdfOperation,
        PDFEditor
    }
}
