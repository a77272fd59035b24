// Stand-in for the BlazorInputFile package (not served by the registry here): only the members the
// web UI (007) uses. The file choice is handed on to the framework's own InputFile component.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorInputFile
{
    /// <summary>A file chosen in the browser.</summary>
    public interface IFileListEntry
    {
        /// <summary>MIME type the browser gives the file.</summary>
        string Type { get; }

        /// <summary>Reads the whole file; a file larger than <paramref name="maxSizeBytes"/> throws.</summary>
        Task<MemoryStream> ReadAllAsync(int maxSizeBytes);
    }

    /// <summary>File input that reports the chosen files as <see cref="IFileListEntry"/>.</summary>
    public class InputFile : ComponentBase
    {
        [Parameter] public EventCallback<IFileListEntry[]> OnChange { get; set; }

        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(0);
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Changed));
            builder.CloseComponent();
        }

        private Task Changed(InputFileChangeEventArgs e) =>
            OnChange.InvokeAsync(e.GetMultipleFiles(Math.Max(e.FileCount, 1)).Select(f => (IFileListEntry)new FileListEntry(f)).ToArray());

        private sealed class FileListEntry(IBrowserFile file) : IFileListEntry
        {
            public string Type => file.ContentType;

            public async Task<MemoryStream> ReadAllAsync(int maxSizeBytes)
            {
                var ms = new MemoryStream();
                await using var stream = file.OpenReadStream(maxSizeBytes);
                await stream.CopyToAsync(ms);
                ms.Position = 0;
                return ms;
            }
        }
    }
}
