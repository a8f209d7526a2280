/*
 * Output formats, numbered 0 to 4 in declaration order.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum RecoverFormat
    {
        RF_html,
        RF_csv,
        RF_vcf,
        RF_pdf,
        RF_other
    }
}
