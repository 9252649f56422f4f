/*
 * Sends player saves, ranking updates and replay uploads to the backend through a state machine
 * that advances once per frame in Update. Callers only queue work by setting flags. From the None
 * phase, Update starts one request at a time: a save goes first, then a rank update, then a
 * replay. Each request moves m_phase to a phase that polls mBaaSManager until the request ends,
 * then goes back to None, retries, or sets the game to quit. When the network fails, the agent
 * waits in NetworkError and keeps the phase to resume in m_rphase. One instance persists across
 * scenes.
 */
using UnityEngine;
using UnityEngine.Events;

public class mBaaSAgent : MonoBehaviour
{
    [System.Serializable]
    public class OnSaved : UnityEvent { }

    /// <summary>
    /// Raised once a queued save has been confirmed, or at once when _Save had nothing to send;
    /// listeners register through AddListener.
    /// </summary>
    OnSaved m_onSaved = new OnSaved();

    /// <summary>
    /// None is the only phase that starts new work; SaveData, ExecRank, WaitRank and ExecReplay
    /// poll a running request, the Retry and SaveRank phases reissue one, and WaitQuit does
    /// nothing.
    /// </summary>
    private enum ePhase
    {
        None,

        SaveData,
        RetrySave,

        ExecRank,
        RetryGetRank,
        SaveRank,
        WaitRank,

        WaitQuit,

        ExecReplay,

        NetworkError,
    };

    private ePhase  m_phase  = ePhase.None;
    /// <summary>
    /// Phase restored when the NetworkError message panel closes without an abort.
    /// </summary>
    private ePhase  m_rphase = ePhase.None;

    private mBaaSManager    m_mbaas = null;

    /// <summary>
    /// Filled by PlayerData.Get in _Save; once true, Update returns at its top every frame, so no
    /// further request ever runs.
    /// </summary>
    private bool m_cheat       = false;

    private bool    m_req      = false;
    /// <summary>
    /// Set when a save has been sent but not yet confirmed, so that m_onSaved waits for the
    /// SaveData phase to succeed.
    /// </summary>
    private bool    m_reqSave  = false;

    /// <summary>
    /// Pending rank update; it is only looked at after any pending save (m_req) has been handled.
    /// </summary>
    private bool    m_rankReq  = false;

    private string  m_rankName = string.Empty;

    /// <summary>
    /// While true, the None phase starts nothing and CheckExec fails; changed only through Freeze.
    /// </summary>
    private bool    m_freeze   = false;

    private DuelInfo    m_left  = null;
    private DuelInfo    m_right = null;

    /// <summary>
    /// Base64 replay waiting to upload; a non-null value also marks a replay as pending, which
    /// makes UploadReplay ignore new replays until ExecReplay clears it.
    /// </summary>
    private string      m_data = null;
    private int         m_rankBlock = 0;

    private bool        m_leftWin = false;

    private NCMB.NCMBObject m_rankObj = null;

    private int m_retry = 0;

    private NetError    m_net = null;

    private MessagePanel    m_msg = null;

    /// <summary>
    /// Column keys for replay records; name, rate, rank and level are stored twice, with an "l" or
    /// "r" prefix for each side.
    /// </summary>
    public string   m_keyName   = "name";
    public string   m_keyRate   = "rate";
    public string   m_keyRank   = "rank";
    public string   m_keyLvl    = "lvl";
    public string   m_keyVer    = "ver";
    public string   m_keyDate   = "date";
    public string   m_keyLeftWin = "leftWin";
    public string   m_keyData   = "data";

    private static mBaaSAgent   s_instance = null;
    public  static mBaaSAgent   Instance{ get { return s_instance; } }

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads; any later copy destroys
    /// its own GameObject.
    /// </summary>
    private void Awake()
    {
        if(s_instance == null){
            s_instance = this;

            DontDestroyOnLoad( gameObject );
        }else{ 
            Destroy( gameObject );
        }
    }

    private void Update()
    {
        // Looked up lazily because the manager may not exist yet when Awake runs.
        if(m_mbaas == null){
            m_mbaas = mBaaSManager.Instance;
        }

        if(m_cheat){
            return;
        }

        switch(m_phase){
            case ePhase.None:
                if(!m_freeze){
                    if(m_req || m_rankReq || m_data != null){
                        if(mBaaSManager.Reachable()){
                            if(m_req){
                                // _Save returns true even when PlayerData had nothing to send and
                                // the phase stayed None; in that case listeners fire at once,
                                // otherwise they fire later via m_reqSave.
                                if(_Save()){
                                    m_retry = 0;
                                    m_req   = false;

                                    if(m_phase == ePhase.None){
                                        m_onSaved.Invoke();
                                    }else{
                                        m_reqSave = true;
                                    }
                                }
                            }else if(m_rankReq){
                                if(GetRank()){
                                    m_retry    = 0;
                                    m_rankReq  = false;

                                    m_phase = ePhase.ExecRank;
                                }
                            }else if(m_data != null){
                                if(UploadReplay()){
                                    m_phase = ePhase.ExecReplay;
                                }
                            }
                        }else{
                            NotReachable();
                        }
                    }
                }
            break;

            case ePhase.SaveData: 
                if(!m_mbaas.IsExec()){
                    if(m_mbaas.IsSuccess()){
                        if(m_net != null){
                            m_net.Off();
                        }

                        // PlayerData is marked saved only after the backend confirms the write.
                        PlayerData.Instance.Saved();

                        m_phase = ePhase.None;

                        if(m_reqSave){
                            m_reqSave = false;
                            m_onSaved.Invoke();
                        }
                    }else if(m_mbaas.IsValidUser()){
                        if(m_net != null){
                            m_net.On(m_mbaas.GetResult());
                        }
                        
                        if(++m_retry >= Const.RetryMax){
                            Retry(ePhase.RetrySave);
                            m_retry = 0;
                        }else{
                            m_phase = ePhase.RetrySave;
                        }
                    }else{
                        if(m_net != null){
                            m_net.Off();
                        }
                        GameMode.Instance.SetQuit( GameMode.eQuit.User );
                        m_phase = ePhase.WaitQuit;
                    }
                }
            break;

            case ePhase.RetrySave: 
                if(mBaaSManager.Reachable()){
                    // The result is ignored on purpose: if CheckExec fails, the phase stays
                    // RetrySave and the call repeats next frame.
                    _Save();
                }else{
                    NotReachable();
                }
            break;

            case ePhase.ExecRank:
                if(!m_mbaas.IsExec()){
                    if(m_mbaas.IsSuccess()){
                        if(m_net != null){
                            m_net.Off();
                        }

                        // Reuses the ranking record found under m_rankName, or creates a new
                        // record in that class when none exists.
                        m_rankObj = m_mbaas.GetFirstObject();
                        if(m_rankObj == null){
                            m_rankObj = m_mbaas.CreateData(m_rankName);
                        }

                        SetupRankObj();

                        m_phase = ePhase.SaveRank;
                        m_retry = 0;
                    }else if(m_mbaas.IsValidUser()){
                        if(m_net != null){
                            m_net.On(m_mbaas.GetResult());
                        }

                        if(++m_retry >= Const.RetryMax){
                            Retry(ePhase.RetryGetRank);
                            m_retry = 0;
                        }else{
                            m_phase = ePhase.RetryGetRank;
                        }
                    }else{
                        if(m_net != null){
                            m_net.Off();
                        }
                        GameMode.Instance.SetQuit( GameMode.eQuit.User );
                        m_phase = ePhase.WaitQuit;
                    }
                }
            break;

            case ePhase.RetryGetRank: 
                if(mBaaSManager.Reachable()){
                    if(GetRank()){
                        m_phase = ePhase.ExecRank;
                    }
                }else{
                    NotReachable();
                }
            break;

            // Writes m_rankObj as filled by SetupRankObj; WaitRank failures return here and resend
            // the same object without fetching it again.
            case ePhase.SaveRank:
                if(mBaaSManager.Reachable()){
                    if(SaveRank()){
                        m_phase = ePhase.WaitRank;
                    }
                }else{
                    NotReachable();
                }
            break;

            case ePhase.WaitRank:
                if(!m_mbaas.IsExec()){
                    if(m_mbaas.IsSuccess()){
                        if(m_net != null){
                            m_net.Off();
                        }

                        m_phase = ePhase.None;
                    }else if(m_mbaas.IsValidUser()){
                        if(m_net != null){
                            m_net.On(m_mbaas.GetResult());
                        }

                        if(++m_retry >= Const.RetryMax){
                            Retry(ePhase.SaveRank);
                            m_retry = 0;
                        }else{
                            m_phase = ePhase.SaveRank;
                        }
                    }else{
                        if(m_net != null){
                            m_net.Off();
                        }
                        GameMode.Instance.SetQuit( GameMode.eQuit.User );
                        m_phase = ePhase.WaitQuit;
                    }
                }
            break;

            case ePhase.ExecReplay: 
                if(!m_mbaas.IsExec()){
                    // The replay is dropped as soon as the request ends, whether or not it
                    // succeeded, so a failed upload is not retried and a new replay can be queued.
                    m_data = null;

                    if(m_mbaas.IsSuccess()){
                        if(m_net != null){
                            m_net.Off();
                        }
                    }
                    m_phase = ePhase.None;
                }
            break;

            case ePhase.WaitQuit:
                //うごけなくする
            break;
            // Stays here until the panel closes; an abort quits, any other answer resumes
            // m_rphase.
            case ePhase.NetworkError:
                if(m_msg != null){
                    if(!m_msg.IsOn()){
                        if(IsAbort()){
                            Quit();
                        }else{
                            m_phase = m_rphase;
                        }
                    }
                }
            break;
        }
    }

    private bool IsAbort()
    {
        return m_msg.IsAbort();
    }

    /// <summary>
    /// Parks the agent for good and tells GameMode to finish quitting.
    /// </summary>
    private void Quit()
    {
        m_phase = ePhase.WaitQuit;
        GameMode.Instance.SetQuitEnd();
    }

    /// <summary>
    /// Shows the retry panel and moves to NetworkError. It changes nothing when no panel is set, in
    /// the Main scene, or in the Arena before its GameArea is ready; in those cases the current
    /// phase just tries again next frame.
    /// </summary>
    private void NotReachable()
    {
        if(m_msg == null){
            return;
        }

        switch(SceneChanger.Instance.CurrentScene()){
            case SceneChanger.eScene.Main:
                //mainだけ通信無し状態で表示させる
                return;

            case SceneChanger.eScene.Arena:
            {
                GameObject obj = GameObject.Find( "GameArea" );
                if(obj == null){
                    return;
                }
                Arena arena = obj.GetComponent<Arena>();
                if(!arena.IsReady()){
                    return;
                }
            }
                break;
        }        
        
        // The current phase must be saved before it is overwritten, or the resume target would be
        // lost.
        m_rphase = m_phase;
        m_phase  = ePhase.NetworkError;
        m_msg.RetryOn( "サーバーとの通信ができません\n通信環境を整えてください" );
    }

    public void SetMessagePanel( MessagePanel msg )
    {
        m_msg = msg;
    }

    public void AddListener( UnityEngine.Events.UnityAction s )
    {
        m_onSaved.AddListener( s );
    }
    public void RemoveListener( UnityEngine.Events.UnityAction s )
    {
        m_onSaved.RemoveListener( s );
    }

    public void SetNetError( NetError net )
    {
        m_net = net;
    }

    /// <summary>
    /// After NotReachable stores the polling phase, this replaces the resume target so that closing
    /// the dialog reissues the request instead of polling a finished one. If NotReachable returned
    /// early, only m_rphase changes.
    /// </summary>
    private void Retry( ePhase phase )
    {
        NotReachable();

        m_rphase = phase;
    }

    /// <summary>
    /// All gates for starting a request: network reachable, not frozen, not on the Login scene,
    /// GameMode not frozen, and no quit pending.
    /// </summary>
    private bool CheckExec()
    {
        if(!mBaaSManager.Reachable()){
            return false;
        }

        if(m_freeze){
            return false;
        }

        if(SceneChanger.Instance.CurrentScene() == SceneChanger.eScene.Login){
            return false;
        }

        if(GameMode.Instance.IsFreeze()){
            return false;
        }

        if(GameMode.Instance.GetQuit() != GameMode.eQuit.None){
            return false;
        }

        return true;
    }

    /// <summary>
    /// Always queues a save. A rank update is added only when none is pending and
    /// PlayerData.IsStuff is false, and it stays queued until GetRank succeeds.
    /// </summary>
    public void SaveRequest( bool rank )
    {
        m_req = true;
        if(!m_rankReq && rank){
            if(PlayerData.Instance.IsStuff()){
                rank = false;
            }
            m_rankReq = rank;
        }
    }

    /// <summary>
    /// Unfreezing always succeeds; freezing succeeds only if CheckExec passes at that moment, so
    /// the return value tells the caller whether the backend is usable now.
    /// </summary>
    public bool Freeze( bool f )
    {
        if(!f){
            m_freeze = false;
            return true;
        }

        if(!CheckExec()){
            return false;
        }

        m_freeze = true;
        return true;
    }

    public bool IsExecuting()
    {
        return m_phase != ePhase.None;
    }

    /// <summary>
    /// Refused while any phase other than None is running; otherwise the save starts on a later
    /// frame.
    /// </summary>
    public bool Save()
    {
        if(m_phase != ePhase.None){
            return false;
        }

        m_req = true;

        return true;
    }

    private bool _Save()
    {
        if(!CheckExec()){
            return false;
        }
        
        NCMB.NCMBObject obj = m_mbaas.GetUserObject();

        // Get fills obj from the player's data and reports cheating; false means there is nothing
        // to send.
        if(PlayerData.Instance.Get( obj, out m_cheat )){
            if(m_mbaas.SaveData( obj )){
                m_phase = ePhase.SaveData;
            }else{
                m_phase = ePhase.RetrySave;
            }
        }else{
            m_phase = ePhase.None;

            if(m_cheat){
                GameMode.Instance.SetQuit( GameMode.eQuit.Pre );
            }
        }

        // True means CheckExec passed and the request was handled, even if nothing was sent.
        return true;
    }

    private bool GetRank()
    {
        if(!CheckExec()){
            return false;
        }

        // Month mod 3 rotates between three sets of ranking classes; for example, month 7 with
        // block 4 gives "Rank104".
        int id = PlayerData.Instance.GetMonth();
            id %= 3;

        int     block = PlayerData.Instance.GetRankBlock();
        m_rankName = "Rank" + id.ToString() + "0" + block.ToString();

        return m_mbaas.FindDataWithId( m_rankName );
    }

    private bool SaveRank()
    {
        if(!CheckExec()){
            return false;
        }

        return m_mbaas.SaveData( m_rankObj );
    }

    /// <summary>
    /// Overwrites the displayed fields on every save and stamps the user ID under PlayerData's id
    /// key, so the record belongs to this user.
    /// </summary>
    private void SetupRankObj()
    {
        m_rankObj[ "name" ] = PlayerData.Instance.GetDisplayName();
        m_rankObj[ "score"] = PlayerData.Instance.GetRankPoint();
        m_rankObj[ "lvl" ] = PlayerData.Instance.GetLevel();
        m_rankObj[ "rate"] = PlayerData.Instance.GetRate();

        Book book = PlayerData.Instance.GetCurrentBook();
        m_rankObj[ "book" ] = PlayerData.Instance.GetJsonString( book );

        m_rankObj[ PlayerData.Instance.GetIdKey() ] = m_mbaas.GetUserID();
    }

    /// <summary>
    /// Only queues the replay; Update sends it later. The call is ignored for IsStuff players or
    /// while an earlier replay is still pending. The room owner's data always goes on the left
    /// side.
    /// </summary>
    public void UploadReplay( DuelInfo left, DuelInfo right, byte[] data, bool roomOwner )
    {
        if(PlayerData.Instance.IsStuff()){
            return;
        }

        if(m_data != null){
            return;
        }

        m_data = System.Convert.ToBase64String( data );

        if(roomOwner){
            m_left  = left.Clone();
            m_right = right.Clone();
        }else{
            m_left  = right.Clone();
            m_right = left.Clone();
        }
        m_leftWin = roomOwner;

        // The block is captured now, so the replay goes to the class for the block at the time of
        // the match.
        m_rankBlock = PlayerData.Instance.GetRankBlock();
    }

    private bool UploadReplay()
    {
        if(!CheckExec()){
            return false;
        }

        // Zero-padded to two digits; block 3 gives "Replay03".
        string className = string.Format( "Replay{0:00}", m_rankBlock );

        NCMB.NCMBObject obj = m_mbaas.CreateData( className );

        DataProtector   prot = DataProtector.Instance;

        System.DateTime date = SystemTimer.Instance.Now();

        // The date is stored as one integer with its digits in year, month, day order.
        obj[ m_keyDate ] = date.Year * 10000 + date.Month * 100 + date.Day;
        obj[ m_keyData ] = m_data;
        obj[ m_keyVer ]  = PhotonManager.Instance.GetReplayVersion(); 
        obj[ m_keyLeftWin ] = m_leftWin;

        obj[ "l" + m_keyName ] = m_left.m_name;
        // Numeric stats pass through DataProtector.Mask before storage; names are stored as given.
        obj[ "l" + m_keyRate ] = prot.Mask( m_left.m_rate );
        obj[ "l" + m_keyRank ] = prot.Mask( m_left.m_rank );
        obj[ "l" + m_keyLvl  ] = prot.Mask( m_left.m_lvl  );

        obj[ "r" + m_keyName ] = m_right.m_name;
        obj[ "r" + m_keyRate ] = prot.Mask( m_right.m_rate );
        obj[ "r" + m_keyRank ] = prot.Mask( m_right.m_rank );
        obj[ "r" + m_keyLvl  ] = prot.Mask( m_right.m_lvl  );

        return m_mbaas.SaveData( obj );
    }
}
