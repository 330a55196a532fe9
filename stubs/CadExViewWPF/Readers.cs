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
        internal readonly string myValue;

        public Base_UTF16String(string theValue)
        {
            myValue = theValue;
        }
    }

    public class IGES_ReaderParameters
    {
    }

    public class DWG_ReaderParameters
    {
        internal Base_LengthUnit myLengthUnit;
        internal bool myReadDrawing;

        public void SetLengthUnit(Base_LengthUnit theUnit) { myLengthUnit = theUnit; }

        public void SetReadDrawing(bool theValue) { myReadDrawing = theValue; }
    }

    public class ModelData_ModelReader
    {
        internal IGES_ReaderParameters myParameters;

        public void SetReaderParameters(IGES_ReaderParameters theParameters)
        {
            myParameters = theParameters;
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
