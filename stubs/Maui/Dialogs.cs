// Stand-in for the Android alert, action-sheet and prompt dialogs behind MAUI's DisplayAlert, DisplayActionSheet and
// DisplayPromptAsync: each prints its text and is closed by the next answer the host queues.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Phone
{
    public static class Dialogs
    {
        static readonly Queue<string> answers = new Queue<string>();
        static readonly Queue<TaskCompletionSource<string>> open = new Queue<TaskCompletionSource<string>>();

        // Keyed services MAUI's pages look up in their window's MauiContext.
        public static readonly Dictionary<string, object> Services = new Dictionary<string, object>
        {
            ["Microsoft.Maui.Controls.DisplayAlert"] = (Func<Page, AlertArguments, Task<bool>>)(async (page, a) =>
                await Show("dialog: " + Line(a.Title + " | " + a.Message, a.Accept, a.Cancel)) == a.Accept),
            ["Microsoft.Maui.Controls.DisplayActionSheet"] = (Func<Page, ActionSheetArguments, Task<string>>)((page, a) =>
                Show("sheet: " + Line(a.Title, a.Buttons.Append(a.Destruction).Append(a.Cancel).ToArray()))),
            ["Microsoft.Maui.Controls.DisplayPrompt"] = (Func<Page, PromptArguments, Task<string>>)(async (page, a) =>
            {
                var text = await Show("prompt: " + a.Title + " | " + a.Message);
                return text == a.Cancel ? null : text;
            }),
        };

        public static void Answer(string text)
        {
            answers.Enqueue(text);
            Close();
        }

        static Task<string> Show(string line)
        {
            Console.WriteLine(line);
            var dialog = new TaskCompletionSource<string>();
            open.Enqueue(dialog);
            Close();
            return dialog.Task;
        }

        static void Close()
        {
            while (answers.Count > 0 && open.Count > 0)
            {
                var text = answers.Dequeue();
                Console.WriteLine("answer: " + text);
                open.Dequeue().SetResult(text);
            }
        }

        // The dialog's text, then the buttons it has.
        static string Line(string text, params string[] buttons) => string.Join(" | ", buttons.Where(b => b != null).Prepend(text));
    }
}
