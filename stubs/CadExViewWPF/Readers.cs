// Stand-in for the CAD engine (namespace cadex): model readers and their parameters, and the
// licence manager. It parses no file and activates no licence.
namespace cadex
{
    public enum Base_LengthUnit
    {
        MODELDATA_LU_MILLIMETER
    }

    public class Base_UTF16String
    {
        public Base_UTF16String(string theValue)
        {
        }
    }

    public class IGES_ReaderParameters
    {
    }

    public class DWG_ReaderParameters
    {
        public void SetLengthUnit(Base_LengthUnit theUnit) { }

        public void SetReadDrawing(bool theValue) { }
    }

    public class ModelData_ModelReader
    {
        public void SetReaderParameters(IGES_ReaderParameters theParameters)
        {
        }

        /// <summary>
        /// The stand-in parses no format: the model is left as it was and the read fails.
        /// </summary>
        public bool Read(Base_UTF16String theFileName, ModelData_Model theModel)
        {
            return false;
        }
    }

    public static class LicenseManager
    {
        /// <summary>
        /// The stand-in holds no licence, so every key is refused.
        /// </summary>
        public static bool Activate(string theKey)
        {
            return false;
        }
    }
}
