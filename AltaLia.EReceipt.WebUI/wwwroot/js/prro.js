// Functions the UI calls through IJSRuntime.
window.PRRO = {
    // Puts a select back on its first (placeholder) option.
    ClearSelect: function (id) {
        var select = document.getElementById(id);
        if (select) select.selectedIndex = 0;
    },
    // Removes everything the UI keeps in the browser's local storage.
    ClearLocalStorage: function () {
        localStorage.clear();
    },
    // Offers the bytes (base64) to the user as a download under the given name.
    SaveAsFile: function (fileName, base64) {
        var link = document.createElement('a');
        link.download = fileName;
        link.href = 'data:application/octet-stream;base64,' + base64;
        document.body.appendChild(link);
        link.click();
        link.remove();
    }
};
