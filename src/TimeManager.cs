using System;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// 서버에서 받은 날짜값을 이용해서 이하의 기능을 제공한다.
/// 생명력 충전 시간
/// 앱 종료 후 복귀 시 사이의 시간에 대한 감지
/// 일일 보상 감지 스핀
/// 생명력 알림 스케줄링
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
    /// <summary>
    /// UTC stamp of the last pause, quit or resume. It is written with the invariant culture's
    /// default DateTime format and read back with DateTime.TryParse in the same culture.
    /// </summary>
    public const string keyPauseDate = "keyAppPauseDate";

    /// <summary>
    /// 인터넷을 지원하지 않고, 파일에서 불러온 최종 접속 서버 시간 
    /// </summary>
    public const string keyConnectTime = "keyConnectTime";

    /// <summary>
    /// 생명력 타이머 시간
    /// </summary>
    public const string keyLifeTime = "lifeTimer";

    /// <summary>
    /// 마지막 일일보상이 확인된 시간
    /// </summary>
    public const string keyDailyBonusTime = "keyDailyBonusTime";

    /// <summary>
    /// 생명력 1개가 충전되는 시간(초)
    /// </summary>
    public const int OneLifeChargeTime = 1800;

    /// <summary>
    /// 무료 생명력 최대치
    /// </summary>
    public const int FullLifeCount = 5;


    /// <summary>
    /// 무료 생명력이 가득 채워지는 시간(초)
    /// </summary>
    public const int FullLifeChargeTime = 9000;

    /// <summary>
    /// One day in seconds. It is both the delay of the daily notification and the cooldown between
    /// daily spins.
    /// </summary>
    private const int DailyNotiTime = 60 * 60 * 24;

    /// <summary>
    /// 서버 시간-> Loading Time
    /// </summary>
    private DateTime serverDate = default(DateTime);
    /// <summary>
    /// 서버 시간을 불러왔는지 여부
    /// </summary>
    private bool isServerTimeSet = false;

    /// <summary>
    /// 생명력 충전까지 남은 시간
    /// </summary>
    private float lifeTimer = OneLifeChargeTime;

    /// <summary>
    /// 타이머 사용 여부
    /// </summary>
    private bool bStartTimer = true;

    public bool IsServerTimeSet { get { return isServerTimeSet; } }
    public Action<int, float> OnTimerCallBack;

    bool bUnlimited = false;

    public void Init()
    {
        // Read only here, so a purchase takes effect at the next Init.
        bUnlimited = Singleton<RiverPurchaseManager>.Instance.IsPurchaedNonComsumable();
        lifeTimer = ObscuredPrefs.GetFloat(keyLifeTime);
        SelvezaLogger.Log("lifeTimer Loading = " + lifeTimer);

        // Applies the hearts earned during the time since the last saved pause stamp.
        ResumeProcess();
    }

    public void SetLifeTimer()
    {
        int nHearts = 0;

        if (bUnlimited)
        {
            // -1 tells listeners that hearts are unlimited.
            nHearts = -1;
            Singleton<CognitoManager>.Instance.SetHearts(nHearts);
            lifeTimer = OneLifeChargeTime;
        }
        else
        {
            nHearts = Singleton<CognitoManager>.Instance.GetHearts();
            // At or above the cap the countdown stays at a full interval, so the next lost heart
            // starts a fresh 1800 s.
            if (nHearts >= FullLifeCount)
            {
                lifeTimer = OneLifeChargeTime;
            }
        }
        ObscuredPrefs.SetFloat(keyLifeTime, lifeTimer);
        SelvezaLogger.Log("OnTimerCallBack = " + OnTimerCallBack);
        if (OnTimerCallBack != null)
        {
            OnTimerCallBack(nHearts, lifeTimer);
        }
    }

    public float GetLifeTimer()
    {
        return lifeTimer;
    }


    private void OnApplicationPause(bool pauseStatus)
    {
        // Update stops counting while paused; ResumeProcess applies the time away in one step from
        // the saved stamp.
        this.bStartTimer = !pauseStatus;
        SelvezaLogger.Log("TimeManager::OnApplicationPause = " + pauseStatus);

        if (pauseStatus)
        {
            PauseProcess();
        }
        else
        {
            ResumeProcess();
        }
    }

    private void OnApplicationQuit()
    {
        SelvezaLogger.Log("TimeManager::OnApplicationQuit = ");
        // Saving the stamp on quit lets the next Init count offline time toward hearts.
        PauseProcess();
    }

    void PauseProcess()
    {
        // UTC on both sides, so a time zone change doesn't shift the elapsed time.
        var now = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
        ObscuredPrefs.SetString(keyPauseDate, now);
    }

    public void ResumeProcess()
    {
        var pauseDate = DateTime.UtcNow;
        var excuteDate = DateTime.UtcNow;

        var currentLifeCount = Singleton<CognitoManager>.Instance.GetHearts();
        if (currentLifeCount >= TimeManager.FullLifeCount)
        {
            lifeTimer = OneLifeChargeTime;
        }
        else
        {
            string date = ObscuredPrefs.GetString(keyPauseDate);
            SelvezaLogger.Log("SetHeartChargeTime::date = " + date);

            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseDate))
            {
                SelvezaLogger.Log("SetHeartChargeTime::pauseDate = " + pauseDate);
                SelvezaLogger.Log("SetHeartChargeTime::excuteDate = " + excuteDate);
                TimeSpan span = excuteDate - pauseDate;

                float spanSeconds = (float)span.TotalSeconds; //초
                SelvezaLogger.Log("SetHeartChargeTime::spanSeconds = " + spanSeconds);

                // A zero or negative span, as when the device clock moved back, leaves the timer
                // untouched.
                if (spanSeconds > 0)
                {
                    lifeTimer -= spanSeconds;
                    if (lifeTimer < 0)
                    {
                        //정해진 시간을 초과하면 차감만큼 감소시키기 위해 차감범위에 +1한 값을 계산한로 가감한다.
                        currentLifeCount++;
                        // Example: 600 s left and 4200 s away gives -3600, so 1 + 3600 / 1800 = 3
                        // hearts are added.
                        currentLifeCount += (int)(Mathf.Abs(lifeTimer) / OneLifeChargeTime);

                        //하트는 5개가 최대
                        if (currentLifeCount >= FullLifeCount)
                        {
                            currentLifeCount = FullLifeCount;
                        }
                        // The float remainder keeps the sign of lifeTimer, so this lands in (0,
                        // 1800]. -400 gives 1400 and -3600 gives 1800.
                        lifeTimer = OneLifeChargeTime + (lifeTimer % OneLifeChargeTime);
                        Singleton<CognitoManager>.Instance.SetHearts(currentLifeCount);

                    }
                }
            }
            else
            {
                // With no readable stamp the current time is saved so the next resume can measure;
                // this resume adds nothing.
                PauseProcess(); //Issue 196. null이면 현재 날짜 넣어주기
                SelvezaLogger.LogError("keyPauseDate Parse Error");
            }

        }
        // The stamp is renewed so a second resume without a pause does not count the same span again.
        PauseProcess();
        // Persists the timer and notifies listeners, resetting it if hearts are full or unlimited.
        SetLifeTimer();
    }

    void Update()
    {
        if (!bStartTimer)
        {
            return;
        }
        var currentLifeCount = Singleton<CognitoManager>.Instance.GetHearts();
        if (currentLifeCount < TimeManager.FullLifeCount)
        {
            // Comparing whole seconds before and after limits SetLifeTimer and its callback to
            // once per second.
            var nInt = (int)lifeTimer;
            lifeTimer -= Time.deltaTime;
            int nFloat = (int)lifeTimer;
            if (nInt != nFloat)
            {
                // The cast truncates toward zero, so a heart is granted when lifeTimer reaches -1,
                // about a second after zero. At most one heart is granted per frame.
                if (nFloat < 0)
                {
                    lifeTimer = OneLifeChargeTime;
                    currentLifeCount++;
                    Singleton<CognitoManager>.Instance.SetHearts(currentLifeCount);
                }
                if (currentLifeCount >= TimeManager.FullLifeCount)
                {
                    lifeTimer = OneLifeChargeTime;
                }
                SetLifeTimer();
            }
        }
    }

    /// <summary>
    /// 일일 보상을 위해 Spin으로 보상을 가져오고, 다음에 받을 수 있는 시간을 갱신한다.
    /// </summary>
    public void SetDailyBonusGetTime()
    {
        // Without server time nothing is saved and no notification is scheduled.
        if (!isServerTimeSet)
        {
            return;
        }

        // Written with formatDate so CanDailyBonusSpin parses it with the same format.
        ObscuredPrefs.SetString(TimeManager.keyDailyBonusTime, serverDate.ToString(formatDate, CultureInfo.InvariantCulture));
        //하루에 한번 보상을 받을 수 있다는 Noti를 설정한다.
        Singleton<SimpleNotification>.Instance.SendDailyNotification(DailyNotiTime);
    }

    /// <summary>
    /// 인터넷 연결과 서버 시간을 확인한 뒤, 마지막 일일 보상 이후 하루가 지났으면 스핀이 가능하다.
    /// </summary>
    public bool CanDailyBonusSpin()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }

        if (!isServerTimeSet)
        {
            return false;
        }

        var strGetTime = ObscuredPrefs.GetString(TimeManager.keyDailyBonusTime);
        SelvezaLogger.Log("CanDailyBonusSpin::strGetTime =" + strGetTime);

        // No saved claim yet, so the first spin is available.
        if (string.IsNullOrEmpty(strGetTime))
        {
            return true;
        }

        DateTime date;
        if (DateTime.TryParseExact(strGetTime, formatDate, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out date))
        {
            //킷값은 2022-05-11T02:24:17.325Z 이런식으로 들어가고 서버에서 서버 시간을 받아온다 
            SelvezaLogger.Log("CanDailyBonusSpin::date = " + date.ToString(formatDate));
            SelvezaLogger.Log("CanDailyBonusSpin::serverDate = " + serverDate.ToString(formatDate));
            // serverDate is the last fetched server time and does not advance between fetches.
            TimeSpan spanTime = serverDate.Subtract(date);
            SelvezaLogger.Log("CanDailyBonusSpin::spanTime.TotalSeconds = " + spanTime.TotalSeconds);
            // A spin is allowed after a full day since the last claim, or if the claim is stamped
            // later than the server time.
            if (spanTime.TotalSeconds >= TimeManager.DailyNotiTime)
            {
                return true;
            }
            else if (spanTime.TotalSeconds < 0)
            {
                //기기 날짜가 바꼈을 때 하루 지났으면 true, 
                return true;
            }
        }

        // An unparsable stored stamp, or less than a day since the claim, blocks the spin.
        return false;

    }

    //2022-05-10T05:59:26.127Z
    const string formatDate = "yyyy-MM-ddTHH:mm:ss.fffZ";

    /// <summary>
    /// 서버에서 시간 받아오면 셋한다.
    /// </summary>
    public void OnGetServerTimeAsync(string dateString)
    {
        SelvezaLogger.Log("OnGetServerTimeAsync::dateString = " + dateString);
        if (!string.IsNullOrEmpty(dateString) &&
            DateTime.TryParseExact(dateString, formatDate, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out serverDate))
        {
            SelvezaLogger.Log("OnGetServerTimeAsync::serverDate = " + serverDate);
            isServerTimeSet = true;
            AdjustLimitMoveScore(dateString);
        }
    }

    private void AdjustLimitMoveScore(string dateString)
    {
        if (!isServerTimeSet)
        {
            return;
        }

        // The previous stamp is read before being replaced, so each fetch is measured against the
        // one before it.
        var strGetTime = ObscuredPrefs.GetString(TimeManager.keyConnectTime);
        ObscuredPrefs.SetString(TimeManager.keyConnectTime, dateString);
        SelvezaLogger.Log("AdjustLimitMoveScore::strGetTime = " + strGetTime);

        // On the first recorded connection there is nothing to compare.
        if (string.IsNullOrEmpty(strGetTime))
        {
            return;
        }

        DateTime date;
        if (DateTime.TryParseExact(strGetTime, formatDate, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out date))
        {
            TimeSpan spanTime = serverDate - date;
            // Days truncates: 2 days 23 hours gives 2 and no penalty, while 3 days subtracts 75.
            int nDaySpan = spanTime.Days;
            if (nDaySpan > 2)
            {
                //기간이 초과 되었으면 차등 보상 준다.
                Singleton<CognitoManager>.Instance.AddLimitScore(-25 * nDaySpan);
            }
        }
    }

    /// <summary>
    /// 생명력이 가득 찰 때까지 남은 시간 후에 알림을 예약한다.
    /// </summary>
    public void SetLifeNotification(int lifeCount)
    {
        if (lifeCount < FullLifeCount)
        {
            // Example: 2 lives with 600 s on the timer gives 600 + 1800 × 2 = 4200 s until full.
            int notiTime = (int)lifeTimer;
            if (lifeCount < FullLifeCount - 1)
            {
                notiTime += OneLifeChargeTime * (FullLifeCount - 1 - lifeCount);
            }
            if (notiTime > 0)
            {
                Singleton<SimpleNotification>.Instance.SendLifeNotification(notiTime);
            }
        }
    }

}
