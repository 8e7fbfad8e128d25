/*
 * Holds the delegates the host sets for running actions. Invoke and Post start by running the
 * action at once on the calling thread, and assigning null restores that.
 */
using System;

namespace Businnes;

public static class UiSync
{
    static Action<Action> invoke = akcija => akcija();
    static Action<Action> posalji = akcija => akcija();

    public static Action<Action> Invoke
    {
        get => invoke;
        set => invoke = value ?? (akcija => akcija());
    }

    internal static void NaUiNiti(Action akcija) => invoke(akcija);

    public static Action<Action> Post
    {
        get => posalji;
        set => posalji = value ?? (akcija => akcija());
    }
}
