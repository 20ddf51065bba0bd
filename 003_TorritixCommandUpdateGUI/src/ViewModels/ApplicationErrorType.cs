namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// How bad an error passed to MainViewModel.ApplicationError is: an Error is logged and the
    /// program carries on; a FatalError also ends the program with ReturnCodes.FatalError.
    /// </summary>
    public enum ApplicationErrorType
    {
        Error,
        FatalError
    }
}
