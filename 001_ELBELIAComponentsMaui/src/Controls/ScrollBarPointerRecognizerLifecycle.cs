/*
 * Holds attach and detach steps for a pointer recognizer, passed in as callbacks, and returns the
 * new attached flag for the caller to store. Both are no-ops when already in the target state.
 * Attach subscribes handlers and then adds the recognizer only if it is absent. Detach resets
 * pressed state, removes the recognizer and then unsubscribes.
 */
namespace ELBELIA.Components.Maui.Controls;
internal static class ScrollBarPointerRecognizerLifecycle
{
    public static bool Attach(
        bool isAttached,
        Func<bool> containsRecognizer,
        Action subscribePointerHandlers,
        Action addRecognizer )
    {
        if( isAttached )
        {
            return true;
        }

        subscribePointerHandlers();

        if( !containsRecognizer() )
        {
            addRecognizer();
        }

        return true;
    }

    public static bool Detach(
        bool isAttached,
        Action resetPressedState,
        Action removeRecognizer,
        Action unsubscribePointerHandlers )
    {
        if( !isAttached )
        {
            return false;
        }

        resetPressedState();
        removeRecognizer();
        unsubscribePointerHandlers();
        return false;
    }
}
