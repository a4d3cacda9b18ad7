/*
 * Downloads a zipped data bundle for the attProperty category when the requested version differs
 * from the one saved locally, unpacks it under persistentDataPath, and records the new version.
 * Awake publishes the component as Instance, and Start builds the base URL. A caller then runs
 * OnVersionCheck as a coroutine and polls IsDone. SaveBinary writes the bytes to a tmp folder,
 * unzips them into the category folder, deletes the tmp file and only then stores the version
 * through ObscuredPrefs.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class FileFromS3DonwLoader : MonoBehaviour
{
    static public FileFromS3DonwLoader Instance;

    private const string TAG = "FileFromS3Loader::";

    private readonly string HostPath = "https://files.example/games/";

    public string attProperty;
    public string baseVersion;

    private string fileName;
    private string m_BaseURL;

    /// <summary>
    /// Reset in Start and set by OnVersionCheck when the check ends, whether or not a download
    /// happened or succeeded.
    /// </summary>
    private bool isDone = false;

    public bool IsDone
    {
        get
        {
            return isDone;
        }
        set
        {
            isDone = value;
        }
    }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        isDone = false;
        SetBaseURL(attProperty);
    }

    private void SetBaseURL(string property)
    {
        // For attProperty "maps" the URL ends in productName + "/maps/" + the runtime platform
        // name + "/", and the zip file name is appended to it later.
        m_BaseURL = HostPath + Application.productName +  "/" + property + "/" + Application.platform + "/";
    }

    public IEnumerator OnVersionCheck(string version)
    {
        string localVersion = GetVersion();

        // When the versions match, nothing is downloaded and the coroutine only sets isDone.
        if (!version.Equals(localVersion))
        {
            // For example, attProperty "maps" and version "3" give "maps_3.zip".
            fileName = attProperty + "_" + version + ".zip";
            string filePath = m_BaseURL + fileName;

            SelvezaLogger.Log(TAG + "filePath = " + filePath);
            WWW webSite = new WWW(filePath);

            yield return webSite;
            // On a download error the saved version stays unchanged, so the next check with the
            // same version downloads again.
            if ( string.IsNullOrEmpty(webSite.error) )
            {
                SaveBinary(version, webSite.bytes);
            }
            else
            {
                SelvezaLogger.Log(TAG + "OnVersionCheck webSite.error = " + webSite.error);
            }
        }

        isDone = true;
    }

    private IEnumerator OnGetAdnroidStreamingAssetData(string filePath, string exportLocation)
    {
        WWW www = new WWW(filePath);

        yield return www;

        string tmpPath = Application.persistentDataPath + "/tmp/" + fileName;
        System.IO.File.WriteAllBytes(tmpPath, www.bytes);

        ZipUtil.Unzip(tmpPath, exportLocation);
        System.IO.File.Delete(tmpPath);
    }

    void SaveBinary(string version, byte[] dataBytes)
    {
        string savPath = Application.persistentDataPath + "/tmp";
        string tmpPath = savPath + "/" + fileName;

        string exportLocation = Application.persistentDataPath + "/" + attProperty;

        if (!System.IO.Directory.Exists(exportLocation))
        {
            System.IO.Directory.CreateDirectory(exportLocation);
        }

        if ( !System.IO.Directory.Exists(savPath) )
        {
            System.IO.Directory.CreateDirectory(savPath);
        }

        System.IO.File.WriteAllBytes(tmpPath, dataBytes);

        ZipUtil.Unzip(tmpPath, exportLocation);
        System.IO.File.Delete(tmpPath);

        // The version is stored last, so if writing the bytes throws, the old version stays
        // recorded.
        SetVersion(version);
    }

    void SetVersion(string version)
    {
        // The key prefix combined with attProperty keeps one stored version per category.
        ObscuredPrefs.SetString("s3key" + attProperty, version);
    }

    public string GetVersion()
    {
        string version = ObscuredPrefs.GetString("s3key" + attProperty);

        return version;
    }
}
