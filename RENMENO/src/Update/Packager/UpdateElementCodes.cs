/*
 * Gives each ErrCodes result of CheckIsValid and CreateModules an int constant, and maps the
 * CheckError names onto those constants, so callers can use either form.
 */
namespace RENMENO.Update.Packager
{
    /// <summary>
    /// Result codes of CheckIsValid and CreateModules (the values of ErrCodes).
    /// </summary>
    abstract public partial class UpdateElement
    {
        /// <summary>
        /// Each constant is the int value of its ErrCodes member, so it can serve as a case label
        /// or a plain return code.
        /// </summary>
        public const int SUCCESS = (int)ErrCodes.Ok;
        public const int INVALID_NUMBER_OF_ARGUMENTS = (int)ErrCodes.NumberOfArgs;
        public const int VALUE_EXCEEDS_VALID_BOUNDARIES = (int)ErrCodes.Boundary;
        public const int INVALID_NUMBER_OF_NESTED_ELEMENTS = (int)ErrCodes.ElementCount;
        public const int INVALID_BITMASK = (int)ErrCodes.ConChkBitMask;
        public const int CONTAINS_INVALID_ELEMENT_TYPE = (int)ErrCodes.ElementType;
        public const int INVALID_SERIAL_NUMBER = (int)ErrCodes.TransactionSn;
        public const int INVALID_SUSYID = (int)ErrCodes.TransactionSusyId;
        public const int INVALID_PASSWORD_LENGTH = (int)ErrCodes.PwLength;
        public const int CREATE_MODULES = (int)ErrCodes.CreateModules;

        /// <summary>
        /// Several members share a value: InvalidTransactionError and InvalidFirmwarePathError are
        /// both INVALID_NUMBER_OF_ARGUMENTS, so they compare equal and ToString of that value may
        /// give either name.
        /// </summary>
        public enum CheckError
        {
            InvalidTransactionError = INVALID_NUMBER_OF_ARGUMENTS,
            TransactionPasswordError = INVALID_PASSWORD_LENGTH,
            TransactionValueError = VALUE_EXCEEDS_VALID_BOUNDARIES,
            TransactionSusyIdError = INVALID_SUSYID,
            TransactionError = INVALID_NUMBER_OF_NESTED_ELEMENTS,
            InvalidFirmwarePathError = INVALID_NUMBER_OF_ARGUMENTS,
            Exception = CREATE_MODULES
        }
    }
}
