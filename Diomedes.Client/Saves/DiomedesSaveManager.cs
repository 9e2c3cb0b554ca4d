/*
 * Tracks per-match save files in a dictionary keyed by match ID, which is stored in a data
 * container. GetOrCreateForMatch registers a save, SetAsCurrentSave points the game's network
 * manager at it, and DoPrune deletes the oldest entries beyond the limit. Deleting removes the ES3
 * file and the Dawn contract and save containers, then writes the dictionary back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dawn;
using Dawn.Internal;
using System.Linq;
using Diomedes.Client.Networking;
using GameNetcodeStuff;
using Serilog;

namespace Diomedes.Client.Saves;

public class DiomedesSaveManager
{
    private ILogger _logger = DiomedesPlugin.SetupLogging<DiomedesSaveManager>();
    private readonly int _maxSaves;
    private readonly IDataContainer _dataContainer;
    private Dictionary<int, SaveMetadata> _saves;

    /// <summary>
    /// The game is handed this same slot number for every Diomedes save.
    /// </summary>
    public int SaveFileNum => -2;

    public DiomedesSaveManager(IDataContainer dataContainer, int maxSaves)
    {
        _dataContainer = dataContainer;
        _maxSaves = maxSaves;
        _saves = dataContainer.GetOrCreateDefault<Dictionary<int, SaveMetadata>>(DiomedesKeys.SaveDatabase);
    }

    public void DeleteAllSaves()
    {
        using var _ = _dataContainer.CreateEditContext();
        _logger.Warning("Deleting all diomedes saves!");
        // The values are copied with ToList because DeleteSave removes entries from _saves during
        // the loop.
        foreach (SaveMetadata save in _saves.Values.ToList())
        {
            DeleteSave(save);
        }
    }

    private void DeleteSave(SaveMetadata save)
    {
        ClearSave(save);
        _saves.Remove(save.ID);
        // The whole dictionary is written back after each removal.
        _dataContainer.Set(DiomedesKeys.SaveDatabase, _saves);
    }
    public void ClearSave(SaveMetadata save)
    {

        _logger.Information("Deleting save: {SaveName} (created: {TimeCreated})", save.Name, save.Created.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture));
        ES3.DeleteFile(save.Name);
        var contractFile = DawnNetworker.CreateContractContainer(save.Name);
        // Auto-save is switched off on each container before it is deleted and cleared.
        contractFile.AutoSave = false;
        contractFile.DeleteFile();
        contractFile.Clear();
        var saveContainer = DawnNetworker.CreateSaveContainer(save.Name);
        saveContainer.AutoSave = false;
        saveContainer.DeleteFile();

        saveContainer.Clear();

    }

    public void DoPrune()
    {
        using var _ = _dataContainer.CreateEditContext();
        _logger.Information("Checking for oldest saves to remove..");
        // sort it by creation times
        var dateSortedSaves = _saves.Values.OrderBy(it => it.Created).ToList();
        if (dateSortedSaves.Count > _maxSaves)
        {
            _logger.Information("{SortedSaveAmount} is more than the max allowed saves of {MaxSavesAmount}, deleting {NumberToDelete} saves!", dateSortedSaves.Count, _maxSaves, dateSortedSaves.Count - _maxSaves);
            // get the x oldest saves and delete them
            foreach (SaveMetadata save in dateSortedSaves.Take(dateSortedSaves.Count - _maxSaves))
            {
                DeleteSave(save);
            }
        }
    }

    public void SetAsCurrentSave(SaveMetadata save)
    {
        GameNetworkManager.Instance.currentSaveFileName = save.Name;
        GameNetworkManager.Instance.saveFileNum = SaveFileNum;
    }

    public SaveMetadata GetOrCreateForMatch(int matchID)
    {
        // An existing match reuses its save and keeps its first creation time.
        if (_saves.TryGetValue(matchID, out SaveMetadata? save))
        {
            return save!;
        }

        // New saves are named after the match ID, so match 42 gives DiomedesSave42, and are
        // stamped with the UTC creation time.
        var saveData = new SaveMetadata($"DiomedesSave{matchID}", matchID, DateTime.UtcNow);
        _saves[matchID] = saveData;
        _dataContainer.Set(DiomedesKeys.SaveDatabase, _saves);
        return saveData;

    }
}
