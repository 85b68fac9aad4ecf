/*
 * Moves the player along a music-timed route and scores each tap against the route's next target
 * point. EnableTouch places the player at a save point and loads the first actions from
 * MapRegenaration. A later touch runs StartGameAfterMusic, which lines up music playback with
 * elapsedTime plus a latency before StartGame starts the alive-check coroutine. Update then
 * advances time and position every frame, and taps (real or auto) consume one queued action at a
 * time. The run ends through Die when the raycast coroutine finds no road or reaches the start
 * map. elapsedTime, totalTime, process and the perfect counters are shared by scoring, progress
 * display and the game-over popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// isStart is set only once the music and game are aligned; isCanTouch gates taps and is
    /// cleared while StartGameAfterMusic is waiting, so a second touch cannot start another
    /// coroutine.
    /// </summary>
    public bool isStart = false;
    public bool isCanTouch = false;
    public bool isHighScore = false;
    public bool isPause = false;
    public bool isCompleted = false;

    /// <summary>
    /// Current step being followed; MovementUpdate reads its mapType for direction, and its point
    /// is the origin for facing and auto-play steering.
    /// </summary>
    [HideInInspector]
    public PlayerState currAction;
    /// <summary>
    /// Upcoming step whose point and atTime a tap is judged against; it is replaced by
    /// MapRegenaration.GetNextAction after each accepted tap.
    /// </summary>
    [HideInInspector]
    public PlayerState nextAction;

    [Header("Character Settings")]
    public float speed = 1;
    public int characterIndex = 0;

    /// <summary>
    /// Percentage progress at the last trigger hit; EnableTouch passes it to GetStart to choose
    /// where a retry begins.
    /// </summary>
    [HideInInspector]
    public float savePoint = 0f;

    [Header("Effect Settings")]
    public CircleEfx perfectEfxPrefab;
    public CircleEfx normalEfxPrefab;
    public CircleEfx starEfxPrefab;
    public ObjectMoveEfx objMoveEfxPrefab;
    public ToastPerfect toastPerfectPrefab;
    public ParticleSystem completedEfx;

    [Header("Light Settings")]
    public DynamicLight2D.DynamicLight dynLightGradient;
    public DynamicLight2D.DynamicLight dynLightNoGradient;

    [HideInInspector]
    public DynamicLight2D.DynamicLight dynLight; //current active light

    public string[] perfectMesList = { "GOOD...!", "GREAT...!", "EXCELLENT...!", "PERFECT...!" };
    public int smoothCameraLevel = 1;
    public bool moveEfxOnlyPerfect = true;
    public bool isSupportLightEffect = true;

    public bool isAutoPlay = false;

    public GameObject[] allCharacters;
    public GameObject[] allTrails;

    [HideInInspector]
    public ZenCharacter character;

    private Rigidbody2D rg2D;

    /// <summary>
    /// perfectMissCount gains bonus - 1 on every judged tap and feeds perfectRate;
    /// perfectMissSaving is its copy taken at each star, restored by EnableTouch.
    /// </summary>
    private int perfectMissCount, perfectMissSaving;

    private int perfectCount = 0;
    private int star = 0;
    /// <summary>
    /// scoreSaving is the score captured just before a star is awarded, so a retry from that
    /// checkpoint restores the score as it was before the star.
    /// </summary>
    private int score = 0, scoreSaving = 0;

    private int checkRaycastCount = 0;

    private float elapsedTime;
    private float totalTime;
    private float process;
    private float perfectRate;

    [HideInInspector]
    public int mapCount = 0;

    private string perfectMes = string.Empty;

    /// <summary>
    /// Auto-play trigger level: set to 0.2 when a cue is due and decreased by deltaTime every
    /// frame, so a tap fires only on frames where a cue was due.
    /// </summary>
    private float delayAuto = 0;

    private List<PlayerTrail> currTrails;

    private Coroutine checkingAliveCoroutine;
    public bool isShowToastPerfect = true;

    /// <summary>
    /// CreatePool is called for every effect, character and trail prefab here, before any Spawn
    /// call made by OnEnable, taps or trails.
    /// </summary>
    private void Awake()
    {
        this.rg2D = GetComponent<Rigidbody2D>();
        currAction = new PlayerState();
        perfectEfxPrefab.CreatePool(10);
        normalEfxPrefab.CreatePool(10);
        starEfxPrefab.CreatePool(5);
        objMoveEfxPrefab.CreatePool(10);
        toastPerfectPrefab.CreatePool(20);

        for (var i = 0; i < allCharacters.Length; i++)
        {
            allCharacters[i].CreatePool(1);
        }

        for (var i = 0; i < allTrails.Length; i++)
        {
            allTrails[i].CreatePool(10);
        }

        this.currTrails = new List<PlayerTrail>();
    }


    /// <summary>
    /// Recycles any previous character and spawns the one at characterIndex, clamped so an index
    /// past the array picks the last entry.
    /// </summary>
    private void OnEnable()
    {
        if (character != null)
        {
            character.gameObject.Recycle();
        }

        this.character = allCharacters[Mathf.Clamp(characterIndex, 0, allCharacters.Length - 1)].Spawn().GetComponent<ZenCharacter>();
        this.character.transform.SetParent(transform);
        CheckParticleCollision();
    }

    private void OnDisable()
    {
        if (checkingAliveCoroutine != null)
        {
            StopCoroutine(checkingAliveCoroutine);
        }
    }

    private void Update()
    {
        if (!this.isStart || this.isPause)
        {
            return;
        }

        // Auto-play fires a tap once elapsedTime is less than 0.02 s before the cue or past it;
        // with atTime 3.00 and elapsedTime 2.99 the difference is -0.01, so it fires this frame.
        if (isAutoPlay)
        {
            if (nextAction != null)
            {
                if (elapsedTime - nextAction.atTime > -0.02f)
                {
                    delayAuto = 0.2f;
                }
            }
            if (delayAuto >= 0.2f)
            {
                PlayerActionInTouch();
            }
            delayAuto -= Time.deltaTime;
        }

        this.MovementUpdate();
    }

    /// <summary>
    /// savePoint is recomputed on every trigger, while mapCount counts only "map" tags; with
    /// elapsedTime 30 of totalTime 120, p is 25.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("map"))
        {
            this.mapCount++;
        }
        var p = elapsedTime * 100 / totalTime;
        savePoint = GameUIManager.GetSavePointByProcess(p);
    }

    #region CONTROLLERS

    /// <summary>
    /// With auto-play on, a touch can only start the run; all later taps come from Update.
    /// </summary>
    public void TouchHandle()
    {
        if (!isAutoPlay)
        {
            PlayerActionInTouch();
        }
        else if (!isStart && this.isCanTouch)
        {
            StartCoroutine(StartGameAfterMusic());
        }
    }

    /// <summary>
    /// Judges a tap: the distance from the player to nextAction.point picks a bonus, that tap's
    /// kind (star, perfect or normal) decides score and effects, then the camera is nudged and the
    /// next action becomes current.
    /// </summary>
    private void PlayerActionInTouch()
    {
        if (MapRegenaration.instance.isLoading || !this.isCanTouch || isPause)
        {
            return;
        }
        if (!this.isStart)
        {
            StartCoroutine(StartGameAfterMusic());
            return;
        }

        // Taps in the first 0.2 s are ignored, and only actions whose mapType compares at or above
        // MapType.UP, or that jump, are judged.
        if (elapsedTime > 0.2f && nextAction != null)
        {
            if (nextAction.mapType >= MapType.UP || nextAction.isJump)
            {
                var dis = (nextAction.point - transform.position).magnitude;
                var bonus = GameUIManager.GetBonusByRange(dis);

                // perfectCount already includes this tap's bonus before the score below reads it.
                this.perfectMissCount += bonus - 1;
                this.perfectCount += bonus;
                this.CheckPerfect();

                // The current step starts from where the player actually is, not from the target
                // point, so small timing errors do not snap the player.
                currAction.mapType = nextAction.mapType;
                currAction.isJump = nextAction.isJump;
                currAction.isStar = nextAction.isStar;
                currAction.point = this.transform.position;

                if (currAction.isJump)
                {
                    Jump();
                }

                if (currAction.isStar)
                {
                    var c = starEfxPrefab.Spawn();
                    c.Run(nextAction.point);
                    // Checkpoint values are saved before the star point is added, so EnableTouch
                    // restores the pre-star score.
                    perfectMissSaving = perfectMissCount;
                    scoreSaving = score;
                    score += 1;

                    if (ToastScore.instance != null)
                    {
                        ToastScore.instance.Show(score + "");
                    }

                    if (dis < 1)
                    {
                        var objMove = objMoveEfxPrefab.Spawn();
                        var pos = MapRegenaration.instance.checkPointSlider.sliderHandle.position;

                        // The star index is captured before the increment so the callback
                        // recolours the checkpoint this star belongs to.
                        var starCount = star;
                        objMove.Run(ObjectMoveType.STAR, Vector3.zero, pos, 0f, 0, ObjectMoveEfx.RandomDir(), () =>
                        {
                            MapRegenaration.instance.ChangeColorCheckpoint(starCount, false);
                        });
                        this.star++;
                    }
                }
                else
                {
                    // A bonus of 1 is treated as a perfect; score grows by the streak, so three
                    // perfects in a row (perfectCount 1, 2, 3) add 2, 3 and 4.
                    if (bonus == 1)
                    {
                        score += perfectCount + 1;
                        if (ToastScore.instance != null)
                        {
                            ToastScore.instance.Show(score + "");
                        }

                        // From a streak of 5, multiples of 5 show a random list message and others
                        // show a count such as PERFECTx7; below 5 the streak indexes the list, so
                        // 1 gives GOOD and 4 gives PERFECT.
                        if (perfectCount >= 5)
                        {
                            if (perfectCount % 5 == 0)
                            {
                                var l = UnityEngine.Random.Range(0, perfectMesList.Length);
                                perfectMes = perfectMesList[l].ToUpper();
                            }
                            else
                            {
                                perfectMes = "PERFECTx" + perfectCount;
                            }

                            if (isShowToastPerfect)
                            {
                                ToastPerfect.Show(toastPerfectPrefab, perfectMes, 1.5f);
                            }
                        }
                        else
                        {
                            if (isShowToastPerfect)
                            {
                                ToastPerfect.Show(toastPerfectPrefab, perfectMesList[Mathf.Clamp(perfectCount - 1, 0, perfectMesList.Length - 1)].ToUpper(), 1.5f);
                            }
                        }

                        var c = perfectEfxPrefab.Spawn();
                        c.Run(nextAction.point);

                        var objMove = objMoveEfxPrefab.Spawn();
                        var pos = MapRegenaration.instance.checkPointSlider.sliderHandle.position;
                        objMove.Run(ObjectMoveType.CIRCLE, Vector3.zero, pos, 0f, 0, ObjectMoveEfx.RandomDir(), null);
                    }
                    else
                    {
                        // Any non-perfect tap breaks the streak; it scores a point only when
                        // within distance 1 of the target.
                        perfectCount = 0;
                        var c = normalEfxPrefab.Spawn();
                        c.Run(nextAction.point);

                        if (dis < 1)
                        {
                            if (!moveEfxOnlyPerfect)
                            {
                                var objMove = objMoveEfxPrefab.Spawn();
                                var pos = MapRegenaration.instance.checkPointSlider.sliderHandle.position;
                                objMove.Run(ObjectMoveType.CIRCLE, Vector3.zero, pos, 0f, 0, ObjectMoveEfx.RandomDir(), null);
                            }

                            score += 1;

                            if (ToastScore.instance != null)
                            {
                                ToastScore.instance.Show(score + "");
                            }
                        }
                    }
                }

                // rank is the fifth of the song reached, 0 to 5 while elapsedTime stays within
                // totalTime. With smoothCameraLevel 1: zoomRank 3.5, rotateLevel 1, minZoom 3.3;
                // at rank 2 the camera rotates ±45 with zoom clamp(3.8, 3.3, 6) = 3.8, and when
                // rand (0 to 9) is at most 2.65 it also zooms to clamp(2.5, 3.3, 5) = 3.3.
                var rank = Mathf.FloorToInt(elapsedTime * 5 / totalTime);
                var rand = UnityEngine.Random.Range(0, 12 - rank);
                var zoomRank = (8 - smoothCameraLevel) * 0.5f;
                var rotateLevel = (smoothCameraLevel == 1) ? 1 : 2;
                var minZoom = (5 - smoothCameraLevel) * 0.7f + 0.5f;

                if (rank >= 1)
                {
                    // Past zoomRank the angle is multiplied by rotateLevel; with smoothCameraLevel
                    // 2, rank 4 exceeds 3 and turns ±90.
                    var angle = 45 * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1) * (rank <= zoomRank ? 1 : rotateLevel);
                    CameraFollow.instance.SetRotate(angle, Mathf.Clamp(7.0f - rank * 1.6f, minZoom, 6f));

                    if (rand <= rank + (smoothCameraLevel * 0.65f))
                    {
                        CameraFollow.instance.SetZoom(Mathf.Clamp(5.0f - rank * 1.25f, minZoom, 5f), false);
                    }
                }
                nextAction = MapRegenaration.GetNextAction();

                // The newest trail takes the current background colour after each accepted tap.
                if (currTrails.Count > 0)
                {
                    currTrails[currTrails.Count - 1].SetColor(BGColorHelper.GetColor());
                }
                if (nextAction != null)
                {
                    // The atan2 angle of the step is offset by -90, so a step pointing straight up
                    // gives 0.
                    var delta = nextAction.point - currAction.point;
                    float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
                    character.SetDirector(angle - 90);
                }
            }
        }
    }

    /// <summary>
    /// Aligns music with gameplay. A negative latency starts the game first and begins playback
    /// once elapsedTime + latency reaches 0; a positive one plays music first and starts the game
    /// when music time reaches elapsedTime + latency, or cancels and re-enables touch if playback
    /// stops.
    /// </summary>
    private IEnumerator StartGameAfterMusic()
    {
        if (!CheckCanPlay())
        {
            yield break;
        }

        this.isCanTouch = false;

        // Playback is seeked to elapsedTime so a retry from a save point resumes the music at the
        // same moment.
        var latency = UIManager.instance.latencySlider.GetValueScaled();

        UIManager.instance.musicAudioSource.volume = 1;
        UIManager.instance.musicAudioSource.time = elapsedTime;
        UIManager.instance.musicAudioSource.loop = false;

        if (latency < 0)
        {
            this.isStart = true;
            this.isCanTouch = true;
            StartGame();

            while (elapsedTime + latency < 0)
            {
                yield return 0;
            }

            UIManager.instance.musicAudioSource.Play();
        }
        else
        {
            UIManager.instance.musicAudioSource.Play();

            while (UIManager.instance.musicAudioSource.time < elapsedTime + latency)
            {
                if (!UIManager.instance.musicAudioSource.isPlaying)
                {
                    this.isStart = false;
                    this.isCanTouch = true;
                    yield break;
                }
                yield return 0;
            }
            if (UIManager.instance.musicAudioSource.isPlaying)
            {
                this.isStart = true;
                this.isCanTouch = true;
                StartGame();
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Resets the streak, spawns the first trail and starts the alive check; it runs only after
    /// CheckCanPlay has seen at least one life.
    /// </summary>
    void StartGame()
    {
        AnalyticsHelper.instance.Event("Start", new Dictionary<string, object>() { { "stage", GameUIManager.curTrack.name } });

        if (ToastPerfect.instance != null)
        {
            ToastPerfect.instance.message.text = string.Empty;
        }
        if (ToastScore.instance != null)
        {
            ToastScore.instance.Show(score + "");
        }
        GameUIManager.instance.status.text = string.Empty;

        GameUIManager.instance.GameResume();
        LifeCountdownHelper.ReduceLife();
        this.checkRaycastCount = 0;
        this.perfectCount = 0;

        this.SpawnTrail();

        isPause = false;
        isCompleted = false;

        checkingAliveCoroutine = StartCoroutine(CheckRaycastWhileMovement());

        dynLight.Rebuild(true);
        character.Move();
    }

    /// <summary>
    /// Ends a run: computes final progress, shows the game-over popup after 3 s, and clears
    /// movement, trails and the alive check.
    /// </summary>
    void Die()
    {
        AnalyticsHelper.instance.Event("Finish", new Dictionary<string, object>() { { "stage", GameUIManager.curTrack.name }, { "rank", star } });

        if (ToastPerfect.instance != null)
        {
            ToastPerfect.instance.message.text = string.Empty;
        }

        if (ToastScore.instance != null)
        {
            ToastScore.instance.message.text = string.Empty;
        }

        UIManager.MusicFadeOut(0.05f);

        CheckPerfect();

        process = Mathf.Clamp((elapsedTime * 100 / totalTime), 0, 100);
        // Without completion progress is held below 100; without stars it is capped one below each
        // star threshold, so with pointStar[0] at 30, zero stars and 45 percent it becomes 29.
        if (!isCompleted && process >= 100)
        {
            process = 99;
        }

        if (star <= 0)
        {
            if (process >= GameUIManager.userData.gameConfig.pointStar[0])
            {
                process = GameUIManager.userData.gameConfig.pointStar[0] - 1;
            }
        }
        if (star <= 1)
        {
            if (process >= GameUIManager.userData.gameConfig.pointStar[1])
            {
                process = GameUIManager.userData.gameConfig.pointStar[1] - 1;
            }
        }

        var starCount = GameUIManager.GetStarByProcess(process);

        GameUIManager.Toast.ShowLoading(string.Empty, 5);

        DOVirtual.DelayedCall(3, () =>
        {
            GameUIManager.Toast.Hide(true);
            GameUIManager.curStage.totalPlay++;
            GameUIManager.curStage.totalTime += elapsedTime;
            GameUIManager.instance.lifeCanvasMenuTop.Show();
            // The perfect figure is scaled by progress: perfectRate 80 at process 50 shows 40.
            GameUIManager.instance.popupGameOver.Show(score, (int)(perfectRate * process / 100), starCount, (int)process);
        }, true);
        this.currAction = new PlayerState();
        this.isStart = false;
        this.isCanTouch = false;
        isHighScore = false;
        this.rg2D.velocity = Vector2.zero;

        foreach (var trail in currTrails)
        {
            trail.Kill(true);
        }
        currTrails.Clear();

        this.character.Die(isCompleted);
        if (checkingAliveCoroutine != null)
        {
            StopCoroutine(checkingAliveCoroutine);
        }
    }

    public void Pause()
    {
        isPause = true;
        UIManager.instance.musicAudioSource.Pause();
    }

    public void Resume()
    {
        isPause = false;
        UIManager.instance.musicAudioSource.UnPause();
        if (ToastScore.instance != null)
        {
            ToastScore.instance.Show(score + "");
        }
    }

    /// <summary>
    /// Prepares a run. isReset clears all saved values; otherwise score and miss count are restored
    /// from the copies taken at the last star.
    /// </summary>
    public void EnableTouch(bool isReset)
    {
        if (isReset)
        {
            savePoint = 0f;
            this.perfectMissCount = 0;
            this.perfectMissSaving = 0;
            this.score = 0;
            this.scoreSaving = 0;
            this.star = 0;
        }

        this.isCanTouch = true;
        this.isStart = false;
        isPause = false;
        this.completedEfx.gameObject.SetActive(false);
        this.character.StartGame();

        int mapId = 0;
        var c = MapRegenaration.instance.GetStart(savePoint, out mapId);
        this.transform.position = c.transform.position;
        // GetStart returns the map at the save point; for mapId 0 the player starts moving UP,
        // otherwise one action is consumed to rebuild the current step and the following one
        // becomes nextAction.
        this.mapCount = mapId + 1;
        elapsedTime = c.playerState.atTime;

        MapRegenaration.instance.Reset(mapId);

        if (mapId == 0)
        {
            currAction.mapType = MapType.UP;
            this.nextAction = MapRegenaration.GetNextAction();
        }
        else
        {
            var nAct = MapRegenaration.GetNextAction();
            currAction.mapType = nAct.mapType;
            currAction.isJump = nAct.isJump;

            this.nextAction = MapRegenaration.GetNextAction();
        }

        currAction.point = this.transform.position;

        this.dynLight.transform.position = this.transform.position;
        CameraFollow.instance.SetRotate(-1f, 1f);
        CameraFollow.instance.SetZoom(0.5f, true);

        foreach (var trail in currTrails)
        {
            trail.Kill(true);
        }
        currTrails.Clear();
        checkRaycastCount = 0;

        // totalTime must be set before CheckPerfect, which divides by it.
        this.totalTime = (float)MapRegenaration.instance.midiFile.Duration;
        CheckPerfect();

        if (mapId == 0)
        {
            this.perfectMissSaving = 0;
            this.elapsedTime = 0;
            this.star = 0;
        }
        else
        {
            // On a resumed run the stars earned so far are derived from the restart progress: 100
            // or more gives 2, 70 or more gives 1, then one star is added after the effect.
            star = process >= 100 ? 2 : (process >= 70 ? 1 : 0);

            var objMove = objMoveEfxPrefab.Spawn();
            var pos = MapRegenaration.instance.checkPointSlider.sliderHandle.position;
            var starCount = this.star;
            objMove.Run(ObjectMoveType.STAR, Vector3.zero, pos, 0f, 0, ObjectMoveEfx.RandomDir(), () =>
            {
                MapRegenaration.instance.ChangeColorCheckpoint(starCount, false);
            });
            this.star++;
        }

        this.perfectMissCount = this.perfectMissSaving;
        this.score = this.scoreSaving;
    }

    /// <summary>
    /// Auto-play steers straight at the next point; manual play follows the current step's fixed
    /// direction. With no next point, or one at the origin, the player heads for the end map.
    /// </summary>
    private void MovementUpdate()
    {
        var velocity = Vector3.up;
        if (nextAction == null || nextAction.point == Vector3.zero)
        {
            var endPoint = MapRegenaration.instance.GetEnd();
            if (endPoint != null)
            {
                velocity = (endPoint.transform.position - currAction.point).normalized;
            }
            else
            {
                velocity = currAction.GetVelocity();
            }
        }
        else
        {
            if (isAutoPlay)
            {
                velocity = (nextAction.point - currAction.point).normalized;
            }
            else
            {
                velocity = currAction.GetVelocity();
            }
        }

        this.checkRaycastCount += 1;
        elapsedTime += Time.deltaTime;
        if (isCompleted)
        {
            velocity = Vector3.zero;
        }
        // Velocity has length 1 or 0, so at speed 1 the player moves speed * 60 units per second,
        // about 1 unit per frame at 60 fps.
        var newPos = velocity * speed * 60 * Time.smoothDeltaTime;
        this.transform.Translate(newPos);
        this.dynLight.transform.position = this.transform.position;
    }

    /// <summary>
    /// Every frame, unless the character is mid-jump, queries the Map Layer at the player's
    /// position, 0.1 ahead during a jump step. A zero-direction raycast acts as a point test. Road
    /// hits wait two frames before the next probe.
    /// </summary>
    private IEnumerator CheckRaycastWhileMovement()
    {
        while (true)
        {
            if (character.isJumping)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                bool onRoad = false;
                Vector3 delta = currAction.isJump ? currAction.GetVelocity() * 0.1f : Vector3.zero;
                var pos = transform.position + delta;
                RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.zero, Mathf.Infinity, LayerMask.GetMask("Map Layer"));
                if (hit.collider != null)
                {
                    if (hit.collider.CompareTag("map") || hit.collider.CompareTag("jump"))
                    {
                        onRoad = true;
                        yield return new WaitForEndOfFrame();
                    }
                    else if (hit.collider.CompareTag("start map"))
                    {
                        onRoad = true;
                        // Reaching the start map counts as completion only after 5 s and when its
                        // y is less than 0.25 above the player, so the run's own starting map does
                        // not end it.
                        if (hit.transform.position.y - transform.position.y < 0.25f && elapsedTime > 5)
                        {
                            Debug.Log("Completed!!!");
                            this.completedEfx.gameObject.SetActive(true);
                            var c = starEfxPrefab.Spawn();
                            c.Run(hit.transform.position);

                            var objMove = objMoveEfxPrefab.Spawn();
                            var posEfx = MapRegenaration.instance.checkPointSlider.sliderHandle.position;
                            objMove.Run(ObjectMoveType.STAR, Vector3.zero, posEfx, 0f, 0, ObjectMoveEfx.RandomDir(), () =>
                            {
                                MapRegenaration.instance.ChangeColorCheckpoint(2, false);
                            });

                            isCompleted = true;
                            Die();

                            yield break;
                        }
                        yield return new WaitForEndOfFrame();
                    }
                }

                // Leaving the road is fatal only while the X scale is at most 1.
                if (transform.GetScaleX() <= 1 && !onRoad)
                {
                    Die();
                    yield break;
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// process is elapsed percentage capped at 99 until completion; perfectRate is (totalActions +
    /// perfectMissCount) as a percentage, so 200 actions with -20 give 90, and any positive sum
    /// clamps to 100.
    /// </summary>
    private void CheckPerfect()
    {
        process = Mathf.Clamp((elapsedTime * 100 / totalTime), 0, 100);
        if (!isCompleted && process >= 100)
        {
            process = 99;
        }

        MapRegenaration.instance.checkPointSlider.SetValue(process);
        perfectRate = Mathf.Clamp(((MapRegenaration.instance.totalActions + perfectMissCount) * 100f / MapRegenaration.instance.totalActions), 0, 100);
    }

    #endregion

    #region HELPER

    /// <summary>
    /// Shows the purchase popup instead of starting when no life remains.
    /// </summary>
    public bool CheckCanPlay()
    {
        if (GameUIManager.userData.currentLife > 0)
        {
            return true;
        }

        GameUIManager.instance.popupIAP.Show("Opss...!\nYou don’t have any life left to continue...");
        return false;
    }

    public void CheckAutoPlay(UnityEngine.UI.Toggle toggle)
    {
        this.isAutoPlay = toggle.isOn;
        if (isAutoPlay)
        {
            GameUIManager.Toast.ShowNotice("Auto play is turn ON");
        }
        else
        {
            GameUIManager.Toast.ShowNotice("Auto play is turn OFF");
        }
    }

    /// <summary>
    /// SystemInfo reports memory in megabytes, so this flags devices under 1 GB RAM or 512 MB video
    /// memory.
    /// </summary>
    public bool IsLowDevice()
    {
        if (SystemInfo.systemMemorySize < 1024 || SystemInfo.graphicsMemorySize < 512)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Chooses the plain light for low devices, the listed GPUs or Adreno models up to 330, read
    /// from the name's last word ("adreno (tm) 320" parses to 320). Only the chosen light stays
    /// active. Within this class dynLight is set only here, and EnableTouch, StartGame and
    /// MovementUpdate use it.
    /// </summary>
    public void CheckLightSupport()
    {
        string gpuName = SystemInfo.graphicsDeviceName.ToLower();
        int adrenoModel = 9999;
        if (this.IsLowDevice())
        {
            dynLight = dynLightNoGradient;
            isSupportLightEffect = false;
        }
        else if (gpuName.Contains("powervr")
        || gpuName.Contains("apple a4")
        || gpuName.Contains("apple a5")
        || gpuName.Contains("apple a6")
        || gpuName.Contains("apple a7"))
        {
            dynLight = dynLightNoGradient;
            isSupportLightEffect = false;
        }

        else if (gpuName.Contains("adreno") && gpuName.Split(' ') != null && int.TryParse(gpuName.Split(' ').LastOrDefault(), out adrenoModel) && adrenoModel <= 330)
        {
            dynLight = dynLightNoGradient;
            isSupportLightEffect = false;
        }
        else
        {
            dynLight = dynLightGradient;
            isSupportLightEffect = true;
        }
        UILogView.Log(gpuName + " " + isSupportLightEffect, false, false);
        this.dynLightGradient.gameObject.SetActive(isSupportLightEffect);
        this.dynLightNoGradient.gameObject.SetActive(!isSupportLightEffect);

        BGColorHelper.instance.targetLight = dynLight;
    }

    public void CheckParticleCollision()
    {
        character.SetMoveParticleCollisionEnable(!IsLowDevice());
    }

    /// <summary>
    /// The delay is the time to cover the jump distance plus 0.5 at speed * 60 units per second;
    /// jumpDistance 2.5 at speed 1 gives 0.05 s. Trails are killed at takeoff; landing clears
    /// isJump, ending the raycast look-ahead, and spawns a new trail.
    /// </summary>
    private void Jump()
    {
        var delay = ((MidiUtils.jumpDistance + 0.5f) / (speed * 60));
        character.Jump(delay, () =>
        {
            currAction.isJump = false;
            SpawnTrail();
        });
        for (var i = 0; i < currTrails.Count; i++)
        {
            currTrails[i].Kill(false);
        }
    }

    private void SpawnTrail()
    {
        if (allTrails.Length <= 0)
        {
            UILogView.LogError("There isn't any trail prefab", false);
            return;
        }
        // The trail follows characterIndex, clamped like the character, and is added last so the
        // next accepted tap recolours it.
        var trail = allTrails[Mathf.Clamp(characterIndex, 0, allTrails.Length - 1)].Spawn(transform).GetComponent<PlayerTrail>();
        trail.SetColor(BGColorHelper.GetColor());
        currTrails.Add(trail);
    }

    public void ScalePlayer(float scale)
    {
        if (character != null && character.playerMain != null)
        {
            // Previous tweens are killed so rapid calls do not stack; the Y squash runs for 0.1 s,
            // then both axes return to 1 over 0.25 s.
            character.playerMain.DOKill();
            character.playerMain.DOScale(new Vector2(1, scale), 0.1f).SetEase(Ease.InCubic);
            character.playerMain.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
        }
    }

    public void ToggleOnToastPerfect(UnityEngine.UI.Toggle toggle)
    {
        this.isShowToastPerfect = toggle.isOn;
    }

    #endregion
}
