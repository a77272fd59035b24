/*
 * Checks for and starts application updates through UpdateHttpService, and tracks whether one is
 * running with the shared AppState.UpdatingStatus flag. StartUpdate sets that flag, navigates
 * home, asks the API to update, then reads the resulting version and reports it through
 * IUserService.UpdateVersion. GetStatus only reads the flag.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Services;

public class UpdaterService : IUpdaterService
{
    private readonly NavigationManager _navigationManager;
    private readonly IUserService _userService;
    private readonly UpdateHttpService _updaterHttpService;

    public UpdaterService(UpdateHttpService updaterHttpService, IUserService userService,
        NavigationManager navigationManager)
    {
        _updaterHttpService = updaterHttpService;
        _userService = userService;
        _navigationManager = navigationManager;
    }

    public async Task<bool> GetStatus()
    {
        return AppState.UpdatingStatus;
    }

    public async Task<bool> CheckUpdateAvailable()
    {
        var currentVersion = await _updaterHttpService.GetVersion();
        var lastVersion = await _updaterHttpService.GetLastVersion();
        // Both versions must be non-blank, or the result is false. The test is a case-insensitive
        // substring match. For example, current "V2.0.1" with last "v2.0.1" means no update, while
        // last "2.0.2" means an update is available.
        if (!string.IsNullOrWhiteSpace(currentVersion) && !string.IsNullOrWhiteSpace(lastVersion))
            return !currentVersion.Contains(lastVersion, StringComparison.InvariantCultureIgnoreCase);
        return false;
    }

    public async Task<string> GetCurrentVersion()
    {
        return await _updaterHttpService.GetVersion();
    }

    public bool IsUpdaterStarted()
    {
        // On Linux the updater is reported as started without any check.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return true;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return IsUpdaterStartedOnWindows();
        return false;
    }

    private bool IsUpdaterStartedOnWindows()
    {
        // Status reads the named Windows service. ServiceController throws
        // InvalidOperationException when no service of that name exists.
        ServiceController sc = new("HiPOS.Updater");
        return sc.Status == ServiceControllerStatus.Running;
    }

    public async Task StartUpdate()
    {
        // The flag stays true while the update request and version report run, so GetStatus
        // reports an update in progress. It is reset afterwards even if either call throws.
        AppState.UpdatingStatus = true;
        try
        {
            if (_navigationManager.Uri.Length > 2) _navigationManager.NavigateTo("/", false);
            // The version is read only after StartUpdating completes, so the value passed to
            // UpdateVersion reflects the result of the update.
            await _updaterHttpService.StartUpdating();
            var version = await GetCurrentVersion();
            await _userService.UpdateVersion(version);
        }
        finally
        {
            AppState.UpdatingStatus = false;
        }
    }
}
