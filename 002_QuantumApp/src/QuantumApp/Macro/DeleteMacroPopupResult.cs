/*
 * Choices from the delete-macro popup; default(DeleteMacroPopupResult) is Cancel.
 */
namespace QuantumApp.Macro;

public enum DeleteMacroPopupResult
{
    Cancel = 0,
    Remove = 1
}
