/*
 * Persists player progress in an encrypted file under Application.persistentDataPath, named by
 * account ID. Save snapshots GameControl state into PlayerData, and BinaryFormatter writes it
 * through a Rijndael CBC CryptoStream keyed by account ID plus device ID. Load reverses this,
 * limits deserialized types with PlayerDataBinder, merges the values back into GameControl and
 * ProgressionController, and invokes the callback. A missing file makes Load write a fresh save
 * from current state before calling back. A file at the old path is deleted and relic dust is set
 * to 2000.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;
using Galvivio.Framework.Logging;

public class SaveLoad {
    private static string sm_truncateKey;

    protected static Callback loadCallback;
    public delegate void Callback();

    private static readonly Galvivio.Framework.Logging.Logger Log = L.O.G(typeof(SaveLoad));





    private static string TruncateKey {
        get {
            // Key must be 32, 24, or 16 bytes
            // My hack for now: If longer than 32, cut to 32; elif longer than 24, cut to 24;
            if (string.IsNullOrEmpty(sm_truncateKey)) {
                // The key is computed once and cached, so later changes to the account or device
                // ID are not picked up.
                sm_truncateKey = GetTruncateKey(EncryptionKey);
            }
            return sm_truncateKey;
        }
    }

    private static string SavePath {
        get { return Application.persistentDataPath + FileName; }
    }

    private static string SavePathOld {
        get { return string.Format("{0}/{1}_wands_save.dat", Application.persistentDataPath, GameControl.Platform.AccountID); }
    }

    private static string EncryptionKey {
        get { return GameControl.Platform.AccountID + GameControl.DeviceID; }
    }

    private static string FileName {
        get { return GameControl.Platform.AccountID + "_wands_savegame.dat"; }
    }

    


    public static void Save() {
        var rij = new RijndaelManaged();
        // The key is the UTF-8 bytes of the truncated string. Its byte count must be a size
        // Rijndael accepts, and multi-byte characters make it exceed the character count.
        rij.Key = (new UTF8Encoding()).GetBytes(TruncateKey);
        rij.Mode = CipherMode.CBC;
        rij.Padding = PaddingMode.ISO10126;
        PlayerData data = new PlayerData();
        EncryptAndSerialize(SavePath, data, rij);
        Log.Debug("");
    }

    public static void Load(Callback myCallback) {
        loadCallback = myCallback;
        // Because this runs before the existence check, a first load after deleting the old file
        // saves the 2000 relic dust.
        if (File.Exists(SavePathOld)) {
            File.Delete(SavePathOld);
            GameControl.RelicDust = 2000;
        }
        if (!File.Exists(SavePath)) {
            Log.Warning("No save file found at path {0}", SavePath, tags:"57f93633-b10e-454c-ab11-133168817a7b");
            // The new file is written from whatever GameControl currently holds, and the callback
            // still runs.
            Save();
            loadCallback();
            return;
        }

        var rij = new RijndaelManaged();
        rij.Key = (new UTF8Encoding()).GetBytes(TruncateKey);
        rij.Mode = CipherMode.CBC;
        rij.Padding = PaddingMode.ISO10126;

        GameControl.Instance.PrintDebug("truncate key length: " + TruncateKey.Length, false);

        // Exceptions from a wrong key, a corrupted file or a disallowed type propagate out of
        // Load, and the callback is not called.
        PlayerData data = DecryptAndDeserialize(SavePath, rij);
        UnpackData(data);
        Log.Debug("");
        loadCallback();
    }

    public static void ClearSaveData() {
        if (File.Exists(SavePathOld)) {
            File.Delete(SavePathOld);
        }
        if (File.Exists(SavePath)) {
            File.Delete(SavePath);
        }
    }

    private static void UnpackData(PlayerData data) {
        // The loaded amount is clamped to the range 0 to DEFAULT_RELIC_DUST_MAX.
        GameControl.RelicDust = Mathf.Clamp(data.RelicDust, 0, Constants.Rules.DEFAULT_RELIC_DUST_MAX);

        // Unlocks are merged into the existing lists, skipping duplicates, and nothing already
        // unlocked is removed. Null arrays are skipped.
        if (data.UnlockedSpells != null) {
            for (int i = 0; i < data.UnlockedSpells.Length; i++) {
                if (!GameControl.UnlockedSpells.Contains(data.UnlockedSpells[i])) {
                    GameControl.UnlockedSpells.Add(data.UnlockedSpells[i]);
                }
            }
        }
        if (data.UnlockedWands != null) {
            for (int i = 0; i < data.UnlockedWands.Length; i++) {
                if (!GameControl.UnlockedWands.Contains(data.UnlockedWands[i])) {
                    GameControl.UnlockedWands.Add(data.UnlockedWands[i]);
                }
            }
        }

        GameControl.MatchesPlayedTotal  = data.MatchesPlayed;
        GameControl.MatchesWonTotal     = data.MatchesWon;
        GameControl.LastSaveDate        = data.SaveDate;
        GameControl.LastSaveDateWin     = data.SaveDateWin;
        ProgressionController.sm_numberOfUnlockedSpells = data.UnlockTierLevel;
    }

    /// <summary>
    /// A 40-character key becomes 32 characters and a 30-character key becomes 24. Keys of 24
    /// characters or fewer are returned unchanged.
    /// </summary>
    private static string GetTruncateKey(string keyToTruncate) {
        if (keyToTruncate.Length > 32) {
            keyToTruncate = keyToTruncate.Substring(0, 32);
        } else if (keyToTruncate.Length > 24) {
            keyToTruncate = keyToTruncate.Substring(0, 24);
        }
        return keyToTruncate;
    }

    private static void EncryptAndSerialize(string filename, PlayerData data, SymmetricAlgorithm key) {
        FileStream fs = File.Open(filename, FileMode.OpenOrCreate);
        // The IV is a new array of BlockSize/8 bytes. DecryptAndDeserialize builds it the same
        // way, and decryption depends on the two matching.
        key.IV = new byte[key.BlockSize / 8];
        CryptoStream cs = new CryptoStream(fs, key.CreateEncryptor(), CryptoStreamMode.Write);
        BinaryFormatter bf = new BinaryFormatter();
        bf.Serialize(cs, data);
        // Closing the CryptoStream first flushes the final padded block into the file.
        cs.Close();
        fs.Close();
    }

    private static PlayerData DecryptAndDeserialize(string filename, SymmetricAlgorithm key) {
        FileStream fs = File.Open(filename, FileMode.Open);
        key.IV = new byte[key.BlockSize / 8];
        CryptoStream cs = new CryptoStream(fs, key.CreateDecryptor(), CryptoStreamMode.Read);
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new PlayerDataBinder();
        PlayerData deserializedList = (PlayerData)bf.Deserialize(cs);
        cs.Close();
        fs.Close();
        return deserializedList;
    }

    /// <summary>
    /// Resolves each type name in the stream against a fixed list by full name, ignoring the
    /// assembly name. Any other name throws, which aborts Deserialize.
    /// </summary>
    private sealed class PlayerDataBinder : SerializationBinder {
        private static readonly Type[] AllowedTypes = {
            typeof(PlayerData), typeof(Spells), typeof(WandTypes),
            typeof(Spells[]), typeof(WandTypes[]), typeof(int[]), typeof(int), typeof(DateTime)
        };

        public override Type BindToType(string assemblyName, string typeName) {
            for (int i = 0; i < AllowedTypes.Length; i++) {
                if (AllowedTypes[i].FullName == typeName) {
                    return AllowedTypes[i];
                }
            }
            throw new SerializationException("Unexpected type in save data: " + typeName);
        }
    }
}

/// <summary>
/// BinaryFormatter stores fields, including auto-property backing fields, by name. Renaming or
/// retyping a member here stops existing saves from loading.
/// </summary>
[Serializable]
class PlayerData {
    public int RelicDust { get; private set; }
    public int CharacterIndex { get; private set; }
    public int ELO { get; private set; }

    public int UnlockTierLevel { get; private set; }
    public int MatchesPlayed { get; private set; }
    public int MatchesWon { get; private set; }
    public DateTime SaveDate { get; private set; }
    public DateTime SaveDateWin { get; private set; }

    private Spells[] m_spellsUnlocked;
    private WandTypes[] m_wandsUnlocked;
    private int[] m_loadout;

    public int[] Loadout {
        get {
            return m_loadout;
        }
    }

    public Spells[] UnlockedSpells {
        get { return m_spellsUnlocked; }
    }

    public WandTypes[] UnlockedWands {
        get { return m_wandsUnlocked; }
    }

    
    /// <summary>
    /// Builds a snapshot of current GameControl state, copying the unlocked lists into new arrays.
    /// </summary>
    public PlayerData() {
        RelicDust           = GameControl.RelicDust;
        m_spellsUnlocked    = new Spells[GameControl.UnlockedSpells.Count];
        for (int i = 0; i < m_spellsUnlocked.Length; i++) {
            m_spellsUnlocked[i] = GameControl.UnlockedSpells[i];
        }

        m_wandsUnlocked     = new WandTypes[GameControl.UnlockedWands.Count];
        for (int i = 0; i < m_wandsUnlocked.Length; i++) {
            m_wandsUnlocked[i]  = GameControl.UnlockedWands[i];
        }

        MatchesPlayed       = GameControl.MatchesPlayedTotal;
        MatchesWon          = GameControl.MatchesWonTotal;
        SaveDate            = GameControl.LastSaveDate;
        SaveDateWin         = GameControl.LastSaveDateWin;
        CharacterIndex      = GameControl.CharacterIndex;
        UnlockTierLevel     = ProgressionController.sm_numberOfUnlockedSpells;
    }
}
