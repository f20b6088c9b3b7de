/*
 * Extends IBarCodeData with a BinaryData property that returns the data as a raw byte array.
 */
using DevExpress.XtraPrinting.BarCode;

namespace DevExpress.Xpf.Controls {
    public interface IFullBarCodeData : IBarCodeData {
        byte[] BinaryData { get; }
    }
}
