/*
 * Converter commands, identified by name rather than number: ribbon tags are parsed into these
 * values case-insensitively, and the converter receives the name, e.g. PDF2Word@WordAddIn.
 */
namespace PDFConverter.OfficeComAddIn.Enums
{
    public enum ConvertType
    {
        None = 0,
        Word2PDF = 1,
        Excel2PDF = 2,
        PPT2PDF = 3,
        Image2PDF = 4,
        OFD2PDF = 5,
        CAD2PDF = 6,
        PDF2Word = 7,
        PDF2Excel = 8,
        PDF2PPT = 9,
        PDF2Image = 10,
        PDF2TXT = 11,
        PDFSplit = 12,
        PDFMerge = 13,
        PDFPageEdit = 14,
        PDFExportPage = 15,
        PDFEncrypt = 16,
        PDFDecrypt = 17,
        PDFAddWatermark = 18,
        PDFImageExtraction = 19,
        PDFRotate = 20,
        PDFCompress = 21,
        PDFEdit = 22
    }
}
