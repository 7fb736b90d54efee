/*
 * Loads the game content and the player's data into reactive collections that other code observes.
 * CRLoadData runs the whole load pass in a fixed order: it fetches missing or forced content
 * files, lets ReadContent build packages, chapters and cards from database.json, steps
 * CRDownloadPackages to fetch image zips and map card images, and ends with ReadPlayerData.
 * ReadPlayerData looks cards up in allCardsRC, so content has to be read before player data. The
 * two group-sync handlers take database child events for the user's group ids. They change the
 * runtime collections and playerDataModel together, then write playerData.json, so memory and disk
 * stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace ZALDELIA.Solvivia
{
    /// <summary>
    /// Holds the game content (packages, chapters, cards, missions, temporal mutations and their
    /// images) and the player's own data (groups and saints). Content files are fetched from the
    /// content host into persistentDataPath when missing or when forced, and the local copies
    /// are used when the host can't be reached. Player data is kept as JSON in persistentDataPath
    /// and follows the groups listed under the user in the database.
    /// </summary>
    public class ContentManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it is null until this object has woken, and a later instance replaces
        /// an earlier one.
        /// </summary>
        public static ContentManager I { get; private set; }

        /// <summary>
        /// Base URL of the content host, ending in "/".
        /// </summary>
        public string contentUrl;

        public Sprite CardGallerySprite;
        public Sprite CardSelectionSprite;
        /// <summary>
        /// Returned by GetMissionSprite when a mission has no image file on disk.
        /// </summary>
        public Sprite EmptyChapMissSprite;

        /// <summary>
        /// Set to false at the start of CRLoadData and back to true only after player data has been
        /// read, so it stays false for the whole pass.
        /// </summary>
        public bool DataIsLoaded { get; private set; }

        /// <summary>
        /// ReadPlayerData replaces this instance rather than filling it, so a reference taken
        /// before a reload keeps the old data.
        /// </summary>
        public PlayerDataModel playerDataModel = new PlayerDataModel();

        /// <summary>
        /// Holds every package's saints followed by its other cards, in database order;
        /// ReadPlayerData searches it by Data.id, so it must be filled first.
        /// </summary>
        public ReactiveCollection<BaseRuntimeModel> allCardsRC = new ReactiveCollection<BaseRuntimeModel>();
        public ReactiveCollection<BaseRuntimeModel> cardSaints = new ReactiveCollection<BaseRuntimeModel>();
        /// <summary>
        /// Entries here and in handCards are the same objects that also sit in allCardsRC.
        /// </summary>
        public ReactiveCollection<BaseRuntimeModel> cardMissions = new ReactiveCollection<BaseRuntimeModel>();
        /// <summary>
        /// Cards that are neither saints nor missions: the ones a deck is built from.
        /// </summary>
        public ReactiveCollection<BaseRuntimeModel> handCards = new ReactiveCollection<BaseRuntimeModel>();
        public ReactiveCollection<BaseRuntimeModel> chapters = new ReactiveCollection<BaseRuntimeModel>();
        public ReactiveCollection<BaseRuntimeModel> groupsRC = new ReactiveCollection<BaseRuntimeModel>();
        public ReactiveCollection<BaseRuntimeModel> playerSaintsRC = new ReactiveCollection<BaseRuntimeModel>();
        /// <summary>
        /// Replaced with a new list on each read rather than cleared, so a reference held elsewhere
        /// does not see a reload.
        /// </summary>
        public List<TemporalMutationRuntimeModel> temporalMutations = new List<TemporalMutationRuntimeModel>();

        /// <summary>
        /// One chapter per package, so both maps are keyed by the package's display name.
        /// </summary>
        public Dictionary<string, PackageModel> chapterNameToPackageModels = new Dictionary<string, PackageModel>();
        public Dictionary<string, ChapterJsonModel> chapterIdToJsonModels = new Dictionary<string, ChapterJsonModel>();
        /// <summary>
        /// Only mission cards are keyed here; a later package with the same card id overwrites the
        /// earlier entry.
        /// </summary>
        public Dictionary<string, CardJsonModel> cardMissionIdToJsonModels = new Dictionary<string, CardJsonModel>();
        public Dictionary<string, CardSaintJsonModel> cardSaintIdToJsonModels = new Dictionary<string, CardSaintJsonModel>();
        /// <summary>
        /// CardIDStr to the card's front image (Front_, else Doom_, else Hope_).
        /// </summary>
        public Dictionary<string, string> cardIdToImageFilePath = new Dictionary<string, string>();

        /// <summary>
        /// Both the host URL and the local copy under persistentDataPath are built from these
        /// names.
        /// </summary>
        const string DatabaseFile = "database.json";
        const string TemporalMutationsFile = "temporalMutations.json";
        const string QuickReferenceFile = "qr";
        const string StartupMessageFile = "sm";
        /// <summary>
        /// Local only: it is never fetched from the content host.
        /// </summary>
        const string PlayerDataFile = "playerData.json";

        /// <summary>
        /// Never null: ReadContent swaps in a new model when the file is missing or can't be read,
        /// so CRDownloadPackages can always enumerate packages.
        /// </summary>
        DatabaseModel _databaseModel = new DatabaseModel();

        string ImagesFolder { get { return Path.Combine(Application.persistentDataPath, "Images"); } }

        public void Awake()
        {
            I = this;
        }

        #region Loading

        /// <summary>
        /// Runs as a coroutine on this MonoBehaviour, so it stops if the object is disabled or
        /// destroyed.
        /// </summary>
        public void LoadData(bool forceDownload)
        {
            StartCoroutine(CRLoadData(forceDownload));
        }

        /// <summary>
        /// Fetches every content file again and reloads the content.
        /// </summary>
        public void ForceDownloadData()
        {
            LoadData(true);
        }

        IEnumerator CRLoadData(bool forceDownload)
        {
            DataIsLoaded = false;

            string[] files = { DatabaseFile, TemporalMutationsFile, QuickReferenceFile, StartupMessageFile };
            // With forceDownload false and only database.json on disk, toFetch holds the other
            // three names.
            string[] toFetch = files.Where(f => forceDownload || !File.Exists(Path.Combine(Application.persistentDataPath, f))).ToArray();

            if (toFetch.Length > 0)
            {
                // The overlay is only shown when something is fetched; a pass with all files
                // present loads without it.
                GeneralPresenter.I.PresentLoadingOverlay("DOWNLOADING DATA", 0f, "0%");
                for (int i = 0; i < toFetch.Length; i++)
                {
                    UnityWebRequest www = UnityWebRequest.Get(contentUrl + toFetch[i]);
                    yield return www.SendWebRequest();
                    // A failed request leaves any existing copy in place; a file that never
                    // downloaded makes ReadJson return null, and an empty model is used instead.
                    KeepDownload(www, Path.Combine(Application.persistentDataPath, toFetch[i]));
                    // With four files to fetch, the second finished request gives 2/4 = 0.5, shown
                    // as "50%".
                    float progress = (i + 1) / (float)toFetch.Length;
                    GeneralPresenter.I.UpdateLoadingOverlay("DOWNLOADING DATA", progress, PercentText(progress));
                }
            }

            // Must run before the package download, which takes its package list from
            // _databaseModel.
            ReadContent();

            // Stepped here rather than started, so no frame passes between its requests and what
            // follows them.
            IEnumerator packages = CRDownloadPackages(false, true);
            while (packages.MoveNext()) yield return packages.Current;

            // Runs last because saints look their cards up in allCardsRC, which ReadContent fills.
            ReadPlayerData();

            DataIsLoaded = true;
            // Called whether or not this pass showed an overlay.
            GeneralPresenter.I.HideOverlay();
        }

        /// <summary>
        /// Writes the file only when the host answered it; otherwise the local copy stays.
        /// </summary>
        static void KeepDownload(UnityWebRequest www, string localPath)
        {
            // Covers both a failed connection and an HTTP error status such as 404.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogWarningFormat("ContentManager: couldn't download {0}: {1}", www.url, www.error);
                return;
            }

            // Replaces any earlier copy completely.
            File.WriteAllBytes(localPath, www.downloadHandler.data);
        }

        static string PercentText(float progress)
        {
            // The value is truncated, not rounded: 1/3 gives 33.33, shown as "33%".
            return string.Format("{0}%", (int)(progress * 100f));
        }

        /// <summary>
        /// Builds packages, chapters, cards, missions and temporal mutations from the local files.
        /// </summary>
        void ReadContent()
        {
            string databasePath = Path.Combine(Application.persistentDataPath, DatabaseFile);
            _databaseModel = ReadJson<DatabaseModel>(databasePath);
            // A missing or broken database.json leaves no packages, so every content collection
            // ends up empty.
            if (_databaseModel == null) _databaseModel = new DatabaseModel();

            // Cleared first so that a reload doesn't duplicate entries; each Clear raises a reset
            // on the ReactiveCollection, which observers see.
            allCardsRC.Clear();
            cardSaints.Clear();
            cardMissions.Clear();
            handCards.Clear();
            chapters.Clear();
            chapterNameToPackageModels.Clear();
            chapterIdToJsonModels.Clear();
            cardMissionIdToJsonModels.Clear();
            cardSaintIdToJsonModels.Clear();

            foreach (PackageModel package in _databaseModel.packages)
            {
                // Must come before the card loop, which checks membership in
                // cardMissionJsonModels.
                FillTypeLists(package);

                // The chapter's id is the package's display name, so two packages with the same
                // name share map entries, yet both are still added to chapters.
                ChapterJsonModel chapterJsonModel = new ChapterJsonModel();
                chapterJsonModel.id = package.displayName;
                chapterJsonModel.displayName = package.displayName;
                chapterJsonModel.chapterImage = package.image;
                ChapterRuntimeModel chapter = new ChapterRuntimeModel(chapterJsonModel);

                chapterNameToPackageModels[package.displayName] = package;
                chapterIdToJsonModels[package.displayName] = chapterJsonModel;
                chapters.Add(chapter);

                foreach (CardSaintJsonModel saintJsonModel in package.cardSaintJsonModels)
                {
                    CardSaintRuntimeModel saint = new CardSaintRuntimeModel(chapter, saintJsonModel);
                    cardSaintIdToJsonModels[saintJsonModel.id] = saintJsonModel;
                    cardSaints.Add(saint);
                    allCardsRC.Add(saint);
                }

                foreach (CardJsonModel cardJsonModel in package.allCardJsonModels)
                {
                    CardBaseRuntimeModel card = new CardBaseRuntimeModel(chapter, cardJsonModel);
                    // A card counts as a mission when FillTypeLists placed it in
                    // cardMissionJsonModels, that is, when its type contains "Mission"; every
                    // other card, including untyped ones, becomes a hand card.
                    if (package.cardMissionJsonModels.Contains(cardJsonModel))
                    {
                        cardMissionIdToJsonModels[cardJsonModel.id] = cardJsonModel;
                        cardMissions.Add(card);
                    }
                    else
                    {
                        handCards.Add(card);
                    }
                    allCardsRC.Add(card);
                }
            }

            string mutationsPath = Path.Combine(Application.persistentDataPath, TemporalMutationsFile);
            TemporalMutationsContainer container = ReadJson<TemporalMutationsContainer>(mutationsPath);
            // A missing or unreadable file gives an empty list rather than null.
            temporalMutations = container == null
                ? new List<TemporalMutationRuntimeModel>()
                : container.temporalMutationJsonModels.Select(tm => new TemporalMutationRuntimeModel(tm)).ToList();
        }

        /// <summary>
        /// Sorts each card of the package into the list for its type; every id goes in allIds.
        /// </summary>
        static void FillTypeLists(PackageModel package)
        {
            List<CardJsonModel>[] typeLists =
            {
                package.cardFleetingFragmentJsonModels, package.cardDeathJsonModels, package.cardStructureJsonModels,
                package.cardNexusJsonModels, package.cardMutationJsonModels, package.cardSymptomJsonModels,
                package.cardOmenJsonModels, package.cardGiftJsonModels, package.cardThreatJsonModels,
                package.cardTrueThreatJsonModels, package.cardMissionJsonModels, package.cardFragmentJsonModels
            };
            // Cleared so that a reload doesn't add each card to its list a second time.
            foreach (List<CardJsonModel> list in typeLists) list.Clear();
            package.allIds.Clear();

            foreach (CardSaintJsonModel saint in package.cardSaintJsonModels)
            {
                package.allIds.Add(saint.id);
            }

            foreach (CardJsonModel card in package.allCardJsonModels)
            {
                package.allIds.Add(card.id);

                // A null type is treated as empty, which matches no branch: the card gets no type
                // list, but it still goes into allIds and, in ReadContent, into handCards.
                string type = card.type ?? string.Empty;
                // The first three checks are substring matches and the rest are exact matches.
                // "Fleeting Fragment" is tested before "Fragment" because it also contains
                // "Fragment" and would otherwise land in cardFragmentJsonModels; a type such as
                // "Side Mission" still counts as a mission.
                if (type.Contains("Mission")) package.cardMissionJsonModels.Add(card);
                else if (type.Contains("Fleeting Fragment")) package.cardFleetingFragmentJsonModels.Add(card);
                else if (type.Contains("Fragment")) package.cardFragmentJsonModels.Add(card);
                else if (type == "Death") package.cardDeathJsonModels.Add(card);
                else if (type == "Structure") package.cardStructureJsonModels.Add(card);
                else if (type == "Nexus") package.cardNexusJsonModels.Add(card);
                else if (type == "Mutation") package.cardMutationJsonModels.Add(card);
                else if (type == "Symptom") package.cardSymptomJsonModels.Add(card);
                else if (type == "Omen") package.cardOmenJsonModels.Add(card);
                else if (type == "Gift") package.cardGiftJsonModels.Add(card);
                else if (type == "True Threat") package.cardTrueThreatJsonModels.Add(card);
                else if (type == "Threat") package.cardThreatJsonModels.Add(card);
            }
        }

        /// <summary>
        /// The file read as T, or null when it is missing or can't be read.
        /// </summary>
        static T ReadJson<T>(string path) where T : class
        {
            // A missing file returns null silently; only a read or parse failure is logged.
            if (!File.Exists(path)) return null;
            try
            {
                // Content that is literally "null" also deserializes to null, and callers treat
                // that the same as a missing file.
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("ContentManager: couldn't read {0}: {1}", path, ex.Message);
                return null;
            }
        }

        #endregion

        #region Images

        /// <summary>
        /// Fetches and unzips each package's images/{image}.zip into Images/: all of them when
        /// forced, otherwise only those whose chapter image isn't there yet. Outside a load it shows
        /// and hides its own progress overlay.
        /// </summary>
        public void DownloadPackages(bool forceDownload, bool partOfLoad)
        {
            StartCoroutine(CRDownloadPackages(forceDownload, partOfLoad));
        }

        IEnumerator CRDownloadPackages(bool forceDownload, bool partOfLoad)
        {
            // Does nothing when the folder already exists; it has to exist before files are
            // unzipped into it or listed by MapCardImages.
            Directory.CreateDirectory(ImagesFolder);

            // A package counts as already present only when Images/{image}.png exists; packages
            // with an empty image name are never fetched.
            PackageModel[] toFetch = _databaseModel.packages
                .Where(p => !string.IsNullOrEmpty(p.image))
                .Where(p => forceDownload || !File.Exists(Path.Combine(ImagesFolder, p.image + ".png")))
                .ToArray();

            // During a load with nothing to fetch, no overlay appears; outside a load the overlay
            // is always shown, even with nothing to fetch.
            if (toFetch.Length > 0 || !partOfLoad)
            {
                GeneralPresenter.I.PresentLoadingOverlay("DOWNLOADING IMAGES", 0f, "0%");
            }

            for (int i = 0; i < toFetch.Length; i++)
            {
                string zipPath = Path.Combine(Application.persistentDataPath, toFetch[i].image + ".zip");
                // The image name is escaped for the URL, so "Chapter One" is requested as
                // images/Chapter%20One.zip.
                UnityWebRequest www = UnityWebRequest.Get(contentUrl + "images/" + Uri.EscapeDataString(toFetch[i].image) + ".zip");
                yield return www.SendWebRequest();
                KeepDownload(www, zipPath);

                // Skipped when the download failed, because KeepDownload wrote nothing.
                if (File.Exists(zipPath))
                {
                    try
                    {
                        // Passing true overwrites images already extracted under the same names.
                        ZipFile.ExtractToDirectory(zipPath, ImagesFolder, true);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogErrorFormat("ContentManager: couldn't unzip {0}: {1}", zipPath, ex.Message);
                    }
                    // The zip is deleted even when extraction failed, so only unzipped files are
                    // kept in persistentDataPath.
                    File.Delete(zipPath);
                }

                float progress = (i + 1) / (float)toFetch.Length;
                GeneralPresenter.I.UpdateLoadingOverlay("DOWNLOADING IMAGES", progress, PercentText(progress));
            }

            // Runs even when nothing was fetched, so the map always reflects the files currently
            // on disk.
            MapCardImages();

            // During a load, CRLoadData hides the overlay itself after reading player data.
            if (!partOfLoad)
            {
                GeneralPresenter.I.HideOverlay();
            }
        }

        /// <summary>
        /// Maps each CardIDStr to its front image among the unzipped files; the back is found from
        /// the front's name by the card model.
        /// </summary>
        void MapCardImages()
        {
            cardIdToImageFilePath.Clear();
            if (!Directory.Exists(ImagesFolder)) return;

            // Prefix order sets precedence, because the first path found for an id is kept: with
            // Doom_12.png and Hope_12.png both on disk, "12" maps to Doom_12.png.
            string[] frontPrefixes = { "Front_", "Doom_", "Hope_" };
            foreach (string prefix in frontPrefixes)
            {
                foreach (string file in Directory.GetFiles(ImagesFolder, prefix + "*.png"))
                {
                    string fileName = Path.GetFileName(file);
                    // Removes the prefix and extension, so Front_A7.png gives the id "A7".
                    string cardIdStr = Path.GetFileNameWithoutExtension(fileName).Substring(prefix.Length);
                    if (!cardIdToImageFilePath.ContainsKey(cardIdStr))
                    {
                        // The stored path is joined with "/" rather than Path.Combine.
                        cardIdToImageFilePath[cardIdStr] = string.Format("{0}/Images/{1}", Application.persistentDataPath, fileName);
                    }
                }
            }
        }

        /// <summary>
        /// The mission's image Images/Mission_{id}.png, or the empty chapter/mission sprite when
        /// there is none.
        /// </summary>
        public Sprite GetMissionSprite(string id)
        {
            string filepath = string.Format("{0}/Images/Mission_{1}.png", Application.persistentDataPath, id);
            if (!File.Exists(filepath))
            {
                return EmptyChapMissSprite;
            }

            // LoadImage resizes the texture to the file's own size, so the starting size only
            // matters until the bytes load.
            Texture2D tex = new Texture2D(512, 277);
            tex.LoadImage(File.ReadAllBytes(filepath));
            // The pivot is at the top centre. Each call builds a new texture and sprite from disk.
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 1.0f));
        }

        #endregion

        #region Player data

        /// <summary>
        /// Reads the saved player data and builds the groups, then the saints with their cards.
        /// </summary>
        void ReadPlayerData()
        {
            string path = Path.Combine(Application.persistentDataPath, PlayerDataFile);
            playerDataModel = ReadJson<PlayerDataModel>(path);
            if (playerDataModel == null) playerDataModel = new PlayerDataModel();

            // Cleared so that a reload replaces the groups and saints instead of adding to them.
            groupsRC.Clear();
            playerSaintsRC.Clear();

            foreach (GroupJsonModel groupJsonModel in playerDataModel.groups)
            {
                // Every group has to be in groupsRC before the saint loop starts, since each saint
                // is joined to its group there.
                groupsRC.Add(new GroupRuntimeModel(null, groupJsonModel));
            }

            foreach (PlayerSaintJsonModel saintJsonModel in playerDataModel.playerSaints)
            {
                // The constructor joins the saint to its group in groupsRC.
                PlayerSaintRuntimeModel saint = new PlayerSaintRuntimeModel(null, saintJsonModel);
                foreach (KeyValuePair<string, string> cardGuid in saintJsonModel.cardGuids)
                {
                    // The key is the saint's own guid for the card, which is passed on to
                    // GetCardForPlayerSaint; the value is the content card id, found by a linear
                    // search of allCardsRC.
                    BaseJsonModel card = allCardsRC.Select(brm => brm.Data).FirstOrDefault(bjm => bjm.id == cardGuid.Value);
                    if (card != null)
                    {
                        saint.CardsRC.Add(CardBaseRuntimeModel.GetCardForPlayerSaint(saint, card, cardGuid.Key));
                    }
                    else
                    {
                        // The unknown entry stays in saintJsonModel.cardGuids, so SavePlayerData
                        // writes it back unchanged.
                        Debug.LogWarningFormat("ContentManager: saint {0} has unknown card id {1}", saintJsonModel.guid, cardGuid.Value);
                    }
                }
                playerSaintsRC.Add(saint);
            }
        }

        public void SavePlayerData()
        {
            // Rewrites the whole file from playerDataModel each time.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, PlayerDataFile), JsonConvert.SerializeObject(playerDataModel, Formatting.Indented));
        }

        #endregion

        #region Group sync

        /// <summary>
        /// A group id under users/{uid}/groupIds: the group and its saints are read and kept.
        /// </summary>
        public void User_GroupIDs_ChildAdded(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                return;
            }
            // Each added id starts its own coroutine, so several group reads may run at the same
            // time.
            StartCoroutine(CRSyncGroup(args.Snapshot.Key));
        }

        /// <summary>
        /// A group id gone from users/{uid}/groupIds: the group and its saints are dropped locally.
        /// </summary>
        public void User_GroupIDs_ChildRemoved(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                return;
            }
            string groupId = args.Snapshot.Key;

            // ToArray takes a snapshot first, so groupsRC is not changed while it is being
            // enumerated.
            foreach (GroupRuntimeModel group in groupsRC.Cast<GroupRuntimeModel>().Where(g => g.GroupData.guid == groupId).ToArray())
            {
                groupsRC.Remove(group);
            }
            // The JSON list is trimmed as well, so the save below doesn't bring the group back on
            // the next read.
            playerDataModel.groups.RemoveAll(g => g.guid == groupId);

            foreach (PlayerSaintRuntimeModel saint in playerSaintsRC.Cast<PlayerSaintRuntimeModel>().Where(s => s.PlayerSaintData.playGroupGuid == groupId).ToArray())
            {
                playerSaintsRC.Remove(saint);
            }
            playerDataModel.playerSaints.RemoveAll(s => s.playGroupGuid == groupId);

            SavePlayerData();
        }

        IEnumerator CRSyncGroup(string groupId)
        {
            Task<DataSnapshot> groupTask = FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("groups/{0}", groupId)).GetValueAsync();
            // Polls every frame until the database read finishes, keeping the rest of this method
            // on the main thread.
            yield return new WaitUntil(() => groupTask.IsCompleted);

            // A failed read or an absent group leaves local data as it was, and nothing is saved.
            if (groupTask.IsFaulted || groupTask.IsCanceled || groupTask.Result == null || !groupTask.Result.Exists)
            {
                Debug.LogWarningFormat("ContentManager: couldn't read group {0}", groupId);
                yield break;
            }

            GroupFirebaseModel groupFirebaseModel = new GroupFirebaseModel(groupTask.Result);
            // An existing group is updated in place; a new group's JSON model goes into
            // playerDataModel so that it is saved.
            GroupRuntimeModel group = groupsRC.Cast<GroupRuntimeModel>().FirstOrDefault(g => g.GroupData.guid == groupId);
            if (group == null)
            {
                GroupJsonModel groupJsonModel = new GroupJsonModel(groupFirebaseModel);
                playerDataModel.groups.Add(groupJsonModel);
                group = new GroupRuntimeModel(null, groupJsonModel);
                groupsRC.Add(group);
            }
            else
            {
                group.UpdateWithFBData(groupFirebaseModel);
            }

            // The guid list is copied first because the loop yields between saints.
            foreach (string saintGuid in groupFirebaseModel.playerSaintGuids.ToArray())
            {
                Task<DataSnapshot> saintTask = FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("saints/{0}", saintGuid)).GetValueAsync();
                yield return new WaitUntil(() => saintTask.IsCompleted);

                // Only this saint is skipped; the loop goes on to the rest, and the save at the
                // end still runs.
                if (saintTask.IsFaulted || saintTask.IsCanceled || saintTask.Result == null || !saintTask.Result.Exists)
                {
                    Debug.LogWarningFormat("ContentManager: couldn't read saint {0}", saintGuid);
                    continue;
                }

                PlayerSaintFirebaseModel saintFirebaseModel = new PlayerSaintFirebaseModel(saintTask.Result);
                PlayerSaintRuntimeModel saint = playerSaintsRC.Cast<PlayerSaintRuntimeModel>().FirstOrDefault(s => s.PlayerSaintData.guid == saintGuid);
                if (saint == null)
                {
                    PlayerSaintJsonModel saintJsonModel = new PlayerSaintJsonModel(saintFirebaseModel);
                    playerDataModel.playerSaints.Add(saintJsonModel);
                    // The constructor joins the saint to its group in groupsRC.
                    saint = new PlayerSaintRuntimeModel(null, saintJsonModel);
                    playerSaintsRC.Add(saint);
                }
                else if (!group.PlayerSaintsRC.Contains(saint))
                {
                    group.PlayerSaintsRC.Add(saint);
                }
                // Runs for new saints too, right after they are built from the same database
                // model.
                saint.UpdateWithFBData(saintFirebaseModel);
            }

            // Saved once, after every saint of the group has been handled.
            SavePlayerData();
        }

        #endregion
    }
}
