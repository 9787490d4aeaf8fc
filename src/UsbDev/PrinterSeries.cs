/*
 * Gives each printer series the integer of one EN_DevType member, so a device type casts straight
 * to its series; only the two G entries use literal numbers.
 */
using CustomerDefineNamespace;

namespace Vellevia.SDK.Core
{
    /// <summary>
    /// 打印机系列；取值与对应机型的 EN_DevType 相同，设备类型可直接转换为系列
    /// </summary>
    public enum PrinterSeries
    {
        MP = (int)EN_DevType.MP7640,
        /// <summary>
        /// TP76i/TP66i
        /// </summary>
        TP = (int)EN_DevType.TP6541,
        LCP = (int)EN_DevType.LCP8150,
        SP = (int)EN_DevType.SP350,
        TP2000 = (int)EN_DevType.TP2000,
        T50 = (int)EN_DevType.T50,
        T50Plus = (int)EN_DevType.T50Plus,
        T50Pro = (int)EN_DevType.T50Pro,
        T50S = (int)EN_DevType.T50S,
        BP106 = (int)EN_DevType.BP106,
        BP108 = (int)EN_DevType.BP108,
        MP50_DPI_200 = (int)EN_DevType.MP50L,
        MP50_DPI_300 = (int)EN_DevType.MP50S,
        /// <summary>
        /// Not tied to EN_DevType, so a cast device type only lands here when it holds these same
        /// numbers.
        /// </summary>
        G_DPI_200 = 1001,
        G_DPI_300 = 1002
    }
}
