/*
 * Common key-opening contract: implementations return a status and fill the serial and error
 * strings.
 */
namespace DrugSuperviseAPI
{
    public interface IKey
    {
        int Init(int retType, string keyType, string keyPassword, ref string bUKeyCodeStr, ref string errorInfo);
    }
}
