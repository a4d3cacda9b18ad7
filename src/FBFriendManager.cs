/*
 * Fetches the player's invitable Facebook friends, builds one list row per friend under a content
 * parent, downloads their pictures one after another, and sends app requests to the rows still
 * ticked. FBFriendManager owns the request, the parsing and friendList, while each FBFriend row
 * holds its id, picture URL and toggle. OnLoadingFreinds must have built rows before SetSelectAll
 * or SendInvite have anything to act on, and each new response discards the previous rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.MiniJSON;
using TMPro;

/// <summary>
/// One row of the invite list. Awake finds its picture under a child named "picture" and its label
/// under a child named "name"; the toggle has to be assigned in the Inspector, since SetData writes
/// to it.
/// </summary>
public class FBFriend : MonoBehaviour
{
    public Image imgPicture;
    public TextMeshProUGUI txtName;
    public Toggle toggle;

    string imgUrl;
    string id;

    public string Id
    {
        get { return id; }
        set { id = value; }
    }

    void Awake()
    {
        imgPicture = transform.FindChild("picture").GetComponentInChildren<Image>();
        txtName = transform.FindChild("name").GetComponentInChildren<TextMeshProUGUI>();
    }

    void Destory()
    {
        Destroy(imgPicture.sprite);
    }

    /// <summary>
    /// Keeps the id for SendInvite and the URL for OnLoadPicture, and starts each new row ticked,
    /// so every friend is selected until the player unticks them.
    /// </summary>
    public void SetData(string id, string imgUrl, string name)
    {
        this.id = id;
        this.imgUrl = imgUrl;

        txtName.text = name;

        toggle.isOn = true;      
    }

    /// <summary>
    /// A null or empty URL ends at once with no request. The 64x64 texture is only a starting
    /// buffer that LoadImageIntoTexture resizes to the downloaded image, and the sprite's pivot is
    /// its bottom-left corner.
    /// </summary>
    public IEnumerator OnLoadPicture()
    {
        if (string.IsNullOrEmpty(imgUrl))
            yield break;

        WWW www = new WWW(imgUrl);
        yield return www;

        if (www.error == null)
        {
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(texture);
            www.Dispose();

            imgPicture.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
            imgPicture.SetNativeSize();
        }
        else
        {
            SelvezaLogger.Log("www.error = " + www.error);
            www.Dispose();
        }
    }

}

public class FBFriendManager : MonoBehaviour
{
    static public FBFriendManager Instance;

    public Transform objInviteContentsParent;
    public GameObject objFBFriend;

    [HideInInspector]
    public List<FBFriend> friendList = new List<FBFriend>();
    void Awake()
    {
        Instance = this;
    }
    public void RequestInvatableFriends()
    {
        // The reply arrives later in OnLoadingFreinds; the query asks for at most 500 friends with
        // 64x64 pictures.
        FB.API("/me/invitable_friends?fields=id,name,picture.width(64).height(64)&limit=500", HttpMethod.GET, OnLoadingFreinds);
    }
    public void OnLoadingFreinds(IResult result)
    {
        if (result.Error == null)
        {
            friendList.Clear();

            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // this loop and every old row is removed.
            for (int i = 0; i < objInviteContentsParent.transform.childCount; i++)
            {
                Destroy(objInviteContentsParent.transform.GetChild(i).gameObject);
            }

            object obj;
            if (result.ResultDictionary.TryGetValue("data", out obj))
            {
                List<object> friends = (List<object>)obj;

                if (friends == null)
                    return;


                GameObject friendObj;

                for (int i = 0; i < friends.Count; i++)
                {
                    // Entries that are not dictionaries make no row. When picture.data.url is
                    // absent, url ends empty or null and that row's download is skipped.
                    var entry = friends[i] as Dictionary<string, object>;
                    Dictionary<string, object> picture, pictureData;

                    string id = "";
                    string url = string.Empty;
                    string name = "";

                    if (entry != null)
                    {
                        if (entry.TryGetValue("picture", out picture) && picture.TryGetValue("data", out pictureData))
                            pictureData.TryGetValue("url", out url);


                        entry.TryGetValue("id", out id);
                        entry.TryGetValue("name", out name);

                        friendObj = Instantiate<GameObject>(objFBFriend);

                        // SetParent keeps the world transform by default, so scale and depth are
                        // reset relative to the new parent.
                        friendObj.transform.SetParent(objInviteContentsParent);
                        friendObj.transform.localScale = Vector3.one;
                        friendObj.transform.localPosition = new Vector3(friendObj.transform.localPosition.x, friendObj.transform.localPosition.y, 0f);


                        FBFriend friend = friendObj.GetComponent<FBFriend>();

                        friend.SetData(id, url, name);

                        friendList.Add(friend);
                    }
                }

                // Pictures load one at a time, in list order, after all rows exist.
                StartCoroutine(OnLoadPicture());
            }
        }
    }

    IEnumerator OnLoadPicture()
    {
        for (int i = 0; i < friendList.Count; i++)
        {
            yield return StartCoroutine(friendList[i].OnLoadPicture());
        }
    }

    public void SetSelectAll(Toggle toggle)
    {
        for (int i = 0; i < friendList.Count; i++)
        {
            friendList[i].toggle.isOn = toggle.isOn;
        }
    }

    public void SendInvite()
    {
        List<string> toIdList = new List<string>();

        for (int i = 0; i < friendList.Count; i++)
        {
            if (friendList[i].toggle.isOn)
                toIdList.Add(friendList[i].Id);
        }

        StartCoroutine(OnSendInviteLoop(toIdList));
    }

    /// <summary>
    /// Sends batches of at most 50 ids and waits for each callback before the next; 120 ids go out
    /// as 50, 50 and 20. Each batch is removed from the front of toList, and an empty list ends the
    /// loop at once.
    /// </summary>
    IEnumerator OnSendInviteLoop(List<string> toList)
    {
        bool wait = true;

        while (toList.Count > 0)
        {
            List<string> toFriends = new List<string>();

            for (int i = 0; i < toList.Count; i++)
            {
                toFriends.Add(toList[i]);

                if (toFriends.Count == 50)
                    break;
            }

            toList.RemoveRange(0, toFriends.Count);

            wait = true;
            FB.AppRequest("Come play this great game!",
                            toFriends,
                            null,
                            null,
                            null,
                            null,
                            null,
                            delegate (IAppRequestResult result)
                            {
                                // Cleared whatever the result, so a cancelled request still lets
                                // the next batch go.
                                wait = false;
                            });
            while (wait)
                yield return null;
        }
    }
}
