// Stand-in for the CAD host's runtime exception and its error codes.
namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput = 4,
        InvalidDxfCode = 6,
        DegenerateGeometry = 64,
        FileNotFound = 76,
        NullObjectId = 83,
        WasErased = 84,
        NotOpenForWrite = 85,
        WasOpenForRead = 88,
        WasOpenForWrite = 89,
        FilerError = 110,
        NotApplicable = 121,
        InvalidOpenState = 140,
        NotInDatabase = 156,
        NoDatabase = 161,
        NotOpenForRead = 401,
        AlreadyInDb = 402,
        DuplicateRecordName = 403,
        RegappIdNotFound = 404,
        InvalidResBuf = 405,
        OnLockedLayer = 406,
        NoActiveTransactions = 407,
        NotTopTransaction = 408,
        BadDwgFile = 409,
        KeyNotFound = 410,
    }

    public class Exception : System.Exception
    {
        /// <summary>
        /// The message is the bare enum name, such as InvalidInput; AutoCAD's carries an e prefix,
        /// such as eInvalidInput.
        /// </summary>
        public Exception(ErrorStatus errorStatus) : this(errorStatus, errorStatus.ToString()) { }

        public Exception(ErrorStatus errorStatus, string message) : base(message)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }
}
