/*
 * Turns a MIDI file into a scrolling road of pooled pieces. Regenarate(string) parses the bytes on
 * a worker thread into step codes per note track. Update waits for that thread, or aborts it on
 * timeout, then runs DoRegenarate on the main thread. Generation lays out pieces from the first
 * track over several frames, enqueuing each action piece's state for the player to consume through
 * GetNextAction. Once loading ends, DoUpdateRoad or LateUpdate shows only a window of pieces
 * around player.mapCount. Reset rebuilds the action queue and places the star checkpoints.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using MidiCS;
using System.Threading;
using DG.Tweening;
using UnityEngine.UI;

public class MapRegenaration : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; MapChild.Run and GetNextAction reach this object through it.
    /// </summary>
    public static MapRegenaration instance;

    public MapChild mapPrefabs;
    public MapCorner cornerPrefabs;
    public MapJumpBorder jumpPrefab;
    public TrashChild[] trashObjPrefabs;

    public MidiFile midiFile;

    /// <summary>
    /// Filled by the worker thread, one list per track that has note-on events; generation reads
    /// only mapCodes[0]. Regenarate does not clear it, but ClearAll does.
    /// </summary>
    public List<List<PlayerState>> mapCodes = new List<List<PlayerState>>();

    public PlayerController player;

    /// <summary>
    /// All spawned road pieces in road order: START first, END last, with action and NORMAL pieces
    /// between them.
    /// </summary>
    private List<MapChild> allMaps;
    private List<TrashChild> allTrashes;

    private Thread genThread;
    /// <summary>
    /// Generation cursor. Only action codes move it, so NORMAL segments are placed relative to the
    /// last action piece.
    /// </summary>
    private Vector3 currPosGen;
    /// <summary>
    /// Last action code placed; its atTime and mapType give the time gap and direction for the next
    /// code.
    /// </summary>
    private PlayerState lastCode;

    public UISlider speedSlider;

    public List<Image> checkPoints;
    public ProcessSliderHelper checkPointSlider;
    public Color defaultCheckpointColor;
    public Color doneCheckpointColor;

    /// <summary>
    /// Counts spawned trash; its parity picks the side for the next trash, so sides alternate.
    /// </summary>
    public int trashCount = 0;

    private bool isLowFps = false;
    private float checkDeltaTime = 0;

    /// <summary>
    /// Action states in road order; the player takes them one at a time through GetNextAction.
    /// </summary>
    public Queue<PlayerState> playerActionQueue;

    /// <summary>
    /// While true, the visible-window updates in LateUpdate and DoUpdateRoad do nothing. It is
    /// cleared only when the loading canvas finishes hiding.
    /// </summary>
    public bool isLoading = false;

    public int totalActions = 0;

    public bool onTrash = true;

    private bool onLight = true;

    private bool onCoroutine = true;

    /// <summary>
    /// Loading bar fill at the start of generation; the remaining 0.1 is spread across the codes.
    /// </summary>
    public static float startFillAmount = 0.9f;

    /// <summary>
    /// Seconds the worker thread has been running, compared against
    /// AssetBundlesHelper.instance.timeOut.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// Written by the worker thread and read only after it has stopped, to choose between rollback
    /// and generation.
    /// </summary>
    private bool isError;

    private void Awake()
    {
        Application.targetFrameRate = 60;

        instance = this;

        this.playerActionQueue = new Queue<PlayerState>();

        this.player.gameObject.SetActive(false);

        this.allMaps = new List<MapChild>();
        this.allTrashes = new List<TrashChild>();

        // Sets up the pools that Spawn, Recycle and RecycleAll use during generation and ClearAll.
        this.mapPrefabs.CreatePool(200);
        this.cornerPrefabs.CreatePool(50);
        this.jumpPrefab.CreatePool(50);

        for (int i = 0; i < this.trashObjPrefabs.Length; i++)
        {
            this.trashObjPrefabs[i].CreatePool(100);
        }
    }

    private void OnDisable()
    {
        // Started by name elsewhere, so it can be stopped by name; isLoading also pauses the
        // LateUpdate path.
        StopCoroutine("DoUpdateRoad");
        this.isLoading = true;
    }

    private void OnEnable()
    {
    }

    private void Update()
    {
        if (this.genThread != null)
        {
            // The worker has finished, so its results in mapCodes, midiFile and isError can now be
            // read on the main thread.
            if (this.genThread.ThreadState == ThreadState.Aborted || this.genThread.ThreadState == ThreadState.Stopped)
            {
                // Clearing genThread here keeps the timeout check below from running in the same
                // frame.
                this.genThread = null;
                this.isLoading = true;
                UILogView.Log("Read midi done!!", false);

                StartCoroutine(this.isError ? GameUIManager.curStageView.DoRollBack(9) : this.DoRegenarate());
            }
        }
        if(this.genThread != null)
        {
            this.elapsedTime += Time.deltaTime;
            // On timeout, genThread is cleared right after Abort, so the completion check above
            // never sees this thread and cannot also start generation.
            if(this.elapsedTime > AssetBundlesHelper.instance.timeOut)
            {
                this.genThread.Abort();
                this.genThread = null;
                UILogView.LogError("Map Genarate Time Out", false);
                StartCoroutine(GameUIManager.curStageView.DoRollBack(9));
            }
        }
    }

    /// <summary>
    /// player.mapCount seen at the last window update; the window is recomputed only when this
    /// changes.
    /// </summary>
    private int preCount = 0;

    /// <summary>
    /// Latches true the first time DoUpdateRoad finds an already active piece in the shown part of
    /// the window.
    /// </summary>
    private bool hasAnyTrashActive = false;

    private void LateUpdate()
    {
        // Does the same window update as DoUpdateRoad, used only when the coroutine option is off.
        if (!this.onCoroutine)
        {
            if (this.genThread == null && !this.isLoading)
            {
                int offset = GameUIManager.GetMapOffsetAppear();
                if (this.preCount != this.player.mapCount)
                {
                    this.preCount = this.player.mapCount;

                    int startCount = this.player.mapCount + 1;
                    // The window covers startCount - offset - 15 up to startCount + offset + 6,
                    // and only indices above startCount - offset - 5 are shown. Example: mapCount
                    // 49 and offset 10 give startCount 50. The loop covers 25..66; 36..66 are
                    // shown and 25..35 are hidden.
                    for (int i = startCount - offset - 15; i < startCount + offset + 7; i++)
                    {
                        if (i >= 0 && i < this.allMaps.Count)
                        {
                            this.allMaps[i].Run(i > (startCount - offset - 5), i > 10);
                        }
                        
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns every pooled object and empties the piece, trash and code lists; needed before a new
    /// Regenarate because mapCodes is only appended to.
    /// </summary>
    public void ClearAll()
    {
        this.mapPrefabs.RecycleAll();
        this.cornerPrefabs.RecycleAll();
        this.jumpPrefab.RecycleAll();
        for (int i = 0; i < this.trashObjPrefabs.Length; i++)
        {
            this.trashObjPrefabs[i].RecycleAll();
        }
        this.allMaps.Clear();
        this.allTrashes.Clear();
        this.mapCodes.Clear();
    }

    /// <summary>
    /// Returns false and starts nothing when the name is missing from UIManager.instance.allMidis
    /// or its bytes are empty. Otherwise it starts the parse thread and returns true. The map
    /// itself is built later, once Update sees the thread finish.
    /// </summary>
    public bool Regenarate(string fileName)
    {
        if (!UIManager.instance.allMidis.ContainsKey(fileName))
        {
            UILogView.LogError("Midi '" + fileName + "' is not exist in midi dictionary", false);
            return false;
        }

        // genarate map
        byte[] bytes = UIManager.instance.allMidis[fileName];
        if (bytes.Length == 0)
        {
            UILogView.LogError("Midi '" + fileName + "' bytes length 0", false);
            return false;
        }

        this.player.CheckLightSupport();

        this.player.dynLight.gameObject.SetActive(onLight);

        this.elapsedTime = 0;
        this.genThread = null;
        this.genThread = new Thread(() =>
        {
            isError = false;
            // Runs on the worker thread. Each track with at least one NoteOnEvent is converted by
            // MidiUtils.midiToStepsCode at the player's speed. Null results are skipped, and
            // isError is set when nothing usable remains.
            this.midiFile = MidiFile.FromBytes(bytes);
            if (this.midiFile != null)
            {
                var tracks = midiFile.Tracks.Where(t => t.Messages.Any(x => x is MidiCS.Events.NoteOnEvent)).ToList();
                if (tracks != null)
                {
                    foreach (var it in tracks)
                    {
                        var code = MidiUtils.midiToStepsCode(it, this.player.speed, 1);
                        if (code != null)
                        {
                            this.mapCodes.Add(code);
                        }
                    }

                    if (this.mapCodes == null || !this.mapCodes.Any())
                    {
                        isError = true;
                    }
                }
                else
                {
                    isError = true;
                }
            }
            else
            {
                isError = true;
            }
        });
        this.genThread.Start();
        return true;
    }

    /// <summary>
    /// Repeats the visible-window update every frame while loading is done. It waits to the end of
    /// frame after an update check and then one more frame, so each loop spans at least one frame.
    /// </summary>
    IEnumerator DoUpdateRoad()
    {
        while (true)
        {
            int offset = GameUIManager.GetMapOffsetAppear();
            if (this.genThread == null && !this.isLoading)
            {
                if (this.preCount != this.player.mapCount)
                {
                    this.preCount = this.player.mapCount;

                    int startCount = this.player.mapCount + 1;
                    for (int i = startCount - offset - 15; i < startCount + offset + 7; i++)
                    {
                        if (i >= 0 && i < this.allMaps.Count)
                        {
                            if(!this.hasAnyTrashActive)
                            {
                                this.hasAnyTrashActive = this.allMaps[i].gameObject.activeSelf && i > (startCount - offset - 5);
                            }
                            this.allMaps[i].Run(i > (startCount - offset - 5), i > 10);
                        }

                    }
                }
                yield return new WaitForEndOfFrame();
            }
            yield return 0;
        }
    }

    /// <summary>
    /// Yielding the nested enumerator makes Unity finish the whole generation before the player
    /// gets its first action, becomes visible and receives touch input.
    /// </summary>
    IEnumerator DoRegenarate()
    {
        yield return this.Regenarate(this.player.speed);

        this.player.nextAction = MapRegenaration.GetNextAction();
        this.player.gameObject.SetActive(true);
        this.player.EnableTouch(true);
        CameraFollow.instance.SetZoom(0.5f);
    }

    /// <summary>
    /// Starts a fresh layout: empty queue, cursor at the origin, and a virtual UP code at time 0,
    /// so the first gap is measured from time 0 along UP's velocity.
    /// </summary>
    IEnumerator Regenarate(float speed)
    {
        this.playerActionQueue.Clear();
        this.currPosGen = Vector3.zero;
        this.lastCode = new PlayerState()
        {
            atTime = 0,
            mapType = MapType.UP
        };

        yield return this.RegenateMapAtLevel(0, this.currPosGen, speed);
    }

    /// <summary>
    /// Rebuilds the action queue from allMaps, starting at fromIndex, and shows only the first 10
    /// pieces. It then clears and re-places the two star checkpoints. A fromIndex of 0 also resets
    /// totalActions and all three checkpoint colors.
    /// </summary>
    public void Reset(int fromIndex = 0)
    {
        int count = 0;
        this.playerActionQueue.Clear();
        foreach (var map in allMaps)
        {
            map.gameObject.SetActive(count < 10);
            map.star.SetActive(false);
            map.playerState.isStar = false;
            if (map.playerState.mapType >= MapType.UP && count >= fromIndex)
            {
                // Star pieces are enqueued here, before stars are chosen, so they stay in the
                // queue even though their action object is hidden below.
                this.playerActionQueue.Enqueue(map.playerState);
            }
            count++;
        }

        int startIndex = 0, endIndex = 0;
        // Percentages along the song. The defaults 40 and 70 become 0.4 and 0.7 for GetStart,
        // unless gameConfig.pointStar gives at least two values.
        int startStar = 40, endStar = 70;

        if(GameUIManager.userData != null && GameUIManager.userData.gameConfig != null && GameUIManager.userData.gameConfig.pointStar != null && GameUIManager.userData.gameConfig.pointStar.Length >= 2)
        {
            startStar = GameUIManager.userData.gameConfig.pointStar[0];
            endStar = GameUIManager.userData.gameConfig.pointStar[1];
        }

        this.GetStart(startStar * 0.01f, out startIndex);
        this.GetStart(endStar * 0.01f, out endIndex);

        // GetStart reports index 0 when it finds no suitable piece, so 0 means no star here.
        if (startIndex != 0)
        {
            allMaps[startIndex].action.SetActive(false);
            allMaps[startIndex].star.SetActive(true);
            allMaps[startIndex].playerState.isStar = true;
            // The checkpoint's vertical anchor is the piece's time divided by the song duration,
            // e.g. atTime 60 of 150 gives 0.4.
            float process = (float)(allMaps[startIndex].playerState.atTime / this.midiFile.Duration);

            Vector2 anchor = new Vector2(0.5f, process);
            this.checkPoints[0].rectTransform.anchorMax = anchor;
            this.checkPoints[0].rectTransform.anchoredPosition = Vector2.zero;
        }

        if (endIndex != 0)
        {
            allMaps[endIndex].action.SetActive(false);
            allMaps[endIndex].star.SetActive(true);
            allMaps[endIndex].playerState.isStar = true;
            float process = (float)(allMaps[endIndex].playerState.atTime / this.midiFile.Duration);

            Vector2 anchor = new Vector2(0.5f, process);
            this.checkPoints[1].rectTransform.anchorMax = anchor;
            this.checkPoints[1].rectTransform.anchoredPosition = Vector2.zero;
        }

        allMaps[allMaps.Count - 1].star.SetActive(true);

        if (fromIndex == 0)
        {
            this.totalActions = this.playerActionQueue.Count;
            this.ChangeColorCheckpoint(0, true);
            this.ChangeColorCheckpoint(1, true);
            this.ChangeColorCheckpoint(2, true);
        }
    }

    /// <summary>
    /// Copies the list first so each piece can be recycled and removed from allMaps without
    /// changing the list being looped over; every piece is removed.
    /// </summary>
    public void RemovePreviosLevel(int currLevel)
    {
        List<MapChild> selectedMaps = new List<MapChild>();
        for (int i = 0; i < this.allMaps.Count; i++)
        {
            selectedMaps.Add(this.allMaps[i]);
        }
        for (int j = 0; j < selectedMaps.Count; j++)
        {
            selectedMaps[j].Recycle();
            this.allMaps.Remove(selectedMaps[j]);
        }
    }
    
    public IEnumerator RegenateMapAtLevel(int level, Vector3 pos, float speed)
    {
        // Builds every code of the first track, one per index. On every 20th index it advances the
        // loading bar and yields a frame. An exception stops the loop and rolls back; success
        // hides the loading canvas.
        this.trashCount = 0;
        GameUIManager.curStageView.imageLoad.fillAmount = startFillAmount;
        int count = this.mapCodes[0].Count;
        bool genFailed = false;

        for (int i = 0; i < count; i++)
        {
            if(i % 20 == 19)
            {
                // Example: count 200 at i = 19 gives 19 * 0.1 / 200 = 0.0095, so the fill becomes
                // 0.9095.
                float amout = i * (1 - startFillAmount) / count;
                GameUIManager.curStageView.imageLoad.fillAmount = startFillAmount + amout;
                yield return null;
            }
            try
            {
                this.GenarateMapAtIndex(i, speed);
            }
            catch(Exception e)
            {
                UILogView.LogError(e.Message + " at " + e.StackTrace, false);
                genFailed = true;
                break;
            }
        }
        if(genFailed)
        {
            yield return GameUIManager.curStageView.DoRollBack(9);
        }
        else
        {
            this.totalActions = this.playerActionQueue.Count;
            UILogView.Log("Genarate Map done!!", false);
            GameUIManager.curStageView.imageLoad.fillAmount = 1;

            GameUIManager.instance.stagesCanvas.Hide(() =>
            {
                GameUIManager.Toast.Hide();
                GameUIManager.curStageView.imageLoad.fillAmount = 0;
                GameUIManager.curStageView.imageTimer.gameObject.SetActive(false);
                // Only here, after the canvas has hidden, do the window updates and the road
                // coroutine start.
                this.isLoading = false;

                if (this.onCoroutine)
                {
                    StartCoroutine("DoUpdateRoad");
                }
            });
            yield return null;
        }
        
    }

    /// <summary>
    /// Places the piece for code i. Action codes move the cursor and become queued action pieces.
    /// NORMAL codes become straight segments stretched over the gap after the last action. Index 0
    /// first inserts a START piece, and the last index swaps the final piece for an END piece.
    /// </summary>
    private void GenarateMapAtIndex(int i, float speed)
    {
        if (i == 0)
        {
            var start = this.mapPrefabs.Spawn();
            start.SetType(new PlayerState()
            {
                mapType = MapType.START
            }, MapType.NORMAL);
            start.transform.SetParent(this.transform, false);
            start.transform.position = Vector3.zero;
            // Inserted at position 0 so START comes before the piece for code 0, which is added
            // just below.
            this.allMaps.Insert(0, start);
        }

        int count = this.mapCodes[0].Count;
        float preAtTime = this.lastCode.atTime;
        MapType preType = this.lastCode.mapType;

        PlayerState curCode = this.mapCodes[0][i];
        PlayerState nextCode = i < count - 1 ? this.mapCodes[0][i + 1] : new PlayerState();

        // Distance is the time since the last action times speed * 60; for example, a 0.5 gap at
        // speed 0.1 gives 3 units. Direction is the velocity of the previous action's type.
        float deltaLength = (curCode.atTime - preAtTime) * (speed * 60);
        Vector3 nextLengthVec = PlayerState.GetVelocity((int)preType);

        if (curCode.mapType >= MapType.UP)
        {
            this.currPosGen += nextLengthVec * deltaLength;
            MapChild child = this.mapPrefabs.Spawn();
            child.SetType(curCode, preType);
            child.transform.SetParent(this.transform, false);
            child.transform.position = this.currPosGen;
            child.transform.localScale = Vector2.one;
            child.playerState.point = child.transform.position;

            this.lastCode = curCode;
            // No trash on the first 8 codes, the last two codes or jump codes.
            if (i < (count - 2) && i >= 8 && !curCode.isJump)
            {
                this.SpawnTrash(child, 1, this.trashCount % 2 == 0 ? -1 : 1, !this.onTrash);
            }
            child.Run(false, false);
            this.allMaps.Add(child);
            this.playerActionQueue.Enqueue(child.playerState);
        }
        else if (curCode.mapType == MapType.NORMAL)
        {
            // The segment begins half a unit past the last action. After a jump it also skips
            // jumpDistance forward, loses that length and is never small.
            bool isJump = this.lastCode.isJump;

            Vector3 pos = this.currPosGen + nextLengthVec * 0.5f;
            if (isJump)
            {
                deltaLength -= MidiUtils.jumpDistance;
                pos += nextLengthVec * MidiUtils.jumpDistance;
                curCode.isSmall = false;
            }
            // One unit is left out of the segment's length, and half a unit is given back when the
            // next code is a jump.
            float length = deltaLength - 1;

            MapChild child = this.mapPrefabs.Spawn();
            child.SetType(new PlayerState()
            {
                atTime = curCode.atTime,
                isSmall = curCode.isSmall
            }, preType);
            child.transform.SetParent(this.transform, false);

            if (nextCode.isJump)
            {
                length += 0.5f;
            }

            if(child.isNewVersion())
            {
                int maxSize = 1;
                // Needs at least 1.2 units. One unit is taken off the small body, which moves half
                // a unit forward, while the corner spans the full length. Example: length 3 gives
                // a small body of 2 and a corner of size 3.
                if(curCode.isSmall && length >= maxSize + 0.2f && i >= 8)
                {
                    length -= maxSize;
                    child.transform.position = pos + nextLengthVec * maxSize * 0.5f;
                    child.SetScale(0.5f, Mathf.Max(length, 0));

                    MapCorner corner = this.cornerPrefabs.Spawn();
                    corner.SetSize(Mathf.Max(length + maxSize, 0));
                    corner.transform.position = pos;
                    corner.transform.SetParent(this.transform, false);
                    corner.transform.SetRotation2D(child.transform.GetRotation2D());

                    child.corner = corner.gameObject;
                }
                else
                {
                    child.transform.position = pos;
                    if (isJump)
                    {
                        MapJumpBorder jumpBorder = this.jumpPrefab.Spawn();
                        // The border is placed jumpDistance + 0.5 behind the segment start, back
                        // over the skipped jump gap, and linked so Run toggles it with the piece.
                        jumpBorder.transform.position = pos - nextLengthVec * (MidiUtils.jumpDistance + 0.5f);
                        jumpBorder.transform.SetParent(this.transform, false);
                        jumpBorder.transform.SetRotation2D(child.transform.GetRotation2D());

                        jumpBorder.SetSize(MidiUtils.jumpDistance);
                        child.jumpEnd = jumpBorder.gameObject;
                    }
                    child.SetScale(1, Mathf.Max(length, 0));
                }
            }
            else
            {
                child.transform.position = pos;

                // Pieces without the v in their name scale the transform instead of resizing
                // sprites, and turn small only from length 1.6.
                if(curCode.isSmall && length >= 1.6f && i >= 8)
                {
                    child.transform.SetScale(0.5f, length);

                    MapCorner corner = this.cornerPrefabs.Spawn();
                    corner.SetSize(Mathf.Max(length, 0));
                    corner.transform.position = pos;
                    corner.transform.SetParent(this.transform, false);
                    corner.transform.SetRotation2D(child.transform.GetRotation2D());

                    child.corner = corner.gameObject;
                }
                else
                {
                    child.transform.SetScale(1, Mathf.Max(length, 0));
                }
            }
            if(length >= 1 && i >= 8 && i < (count - 2))
            {
                // One trash per two whole units, using integer division: length 3.7 gives 1, and
                // 1.5 gives 0.
                int numberTrash = Mathf.FloorToInt(length) / 2;
                this.SpawnTrash(child, numberTrash, this.trashCount % 2 == 0 ? -1 : 1, !this.onTrash);
            }
            child.Run(false, false);
            this.allMaps.Add(child);
        }
        

        if (i == (count - 1))
        {
            // The last piece added is recycled and replaced by an END piece at the same position.
            MapChild end = this.allMaps[this.allMaps.Count - 1];
            this.allMaps.Remove(end);

            var lastChild = this.mapPrefabs.Spawn();
            lastChild.SetType(new PlayerState()
            {
                mapType = MapType.END
            }, MapType.NORMAL);
            lastChild.transform.SetParent(this.transform, false);
            lastChild.transform.position = end.transform.position;
            this.allMaps.Add(lastChild);

            end.Recycle();
        }
    }

    /// <summary>
    /// Returns without spawning when trash is off or when the piece is less than 2.5 units above
    /// the last trash in world y. Because of the onTrash check, isActive is always false when trash
    /// does spawn, and Run shows it later.
    /// </summary>
    private void SpawnTrash(MapChild tf, int size, int xDir, bool isActive)
    {
        if (!this.onTrash)
            return;
        if(this.allTrashes.Count > 0)
        {
            var lastTrash = this.allTrashes[this.allTrashes.Count - 1];
            if (tf.transform.position.y - lastTrash.transform.position.y < 2.5f)
            {
                return;
            }
        }
        int randomTrashType = UnityEngine.Random.Range(0, this.trashObjPrefabs.Length);
        TrashChild trash = this.trashObjPrefabs[randomTrashType].Spawn();
        float rotSlope = tf.GetRotateByType();
        trash.transform.SetParent(this.transform, false);
        trash.SetSize(size);
        trash.SetFlip(xDir);
        // Random.Range(-2, 3) gives integers -2..2, so the child tilts -90 to 90 in 45 degree
        // steps around the slope.
        trash.SetChildRotate(UnityEngine.Random.Range(-2, 3) * 45 + rotSlope);
        // Scaled pieces shift the child up by a quarter of the extra Y scale; a scale of 1 gives
        // no offset.
        trash.SetChildPositionOffset((tf.transform.GetScaleY() - 1) * Vector3.up * 0.25f);
        trash.transform.SetPosition(tf.transform.position);
        trash.transform.SetRotation2D(rotSlope);
        trash.SetActive(isActive);
        this.trashCount++;
        // Linking the trash to its piece lets Run show and hide them together.
        tf.trash = trash;
        this.allTrashes.Add(trash);
    }

    public void ToogleTrash(Toggle toggle)
    {
        // Affects later SpawnTrash calls and Run's visibility check; trash that is already shown
        // is not hidden here.
        this.onTrash = toggle.isOn;
    }

    public void ToggleLight(Toggle toggle)
    {
        // Read only when Regenarate turns the player's light on or off.
        this.onLight = toggle.isOn;
    }

    /// <summary>
    /// Stops any running road coroutine and restarts it only when enabled and active. When
    /// disabled, LateUpdate takes over the window updates.
    /// </summary>
    public void ToggleDOupdateRoadCoroutine(Toggle toggle)
    {
        this.onCoroutine = toggle.isOn;
        this.StopCoroutine("DoUpdateRoad");
        if (this.onCoroutine && this.gameObject.activeInHierarchy)
            this.StartCoroutine("DoUpdateRoad");
    }

    /// <summary>
    /// Finds the first action piece that is not a jump and whose atTime is at or past process times
    /// the song duration. The search starts 30 pieces before the proportional index, e.g. 300
    /// pieces at 0.4 start at 90. A process of 0, 1 or more, or no match, gives index 0 and the
    /// START piece.
    /// </summary>
    public MapChild GetStart(float process, out int index)
    {
        if(process >= 1 || process == 0)
        {
            index = 0;
            return allMaps[0];
        }
        int indexFrom = Mathf.FloorToInt(this.allMaps.Count * process);
        for (int i = (indexFrom - 30); i < this.allMaps.Count; i++)
        {
            if (i < 0)
                continue;
            if (this.allMaps[i].playerState.atTime >= process * this.midiFile.Duration && this.allMaps[i].playerState.mapType >= MapType.UP && !this.allMaps[i].playerState.isJump)
            {
                index = i;
                Debug.Log(this.allMaps[i].playerState.atTime + "   " + this.midiFile.Duration + "   " + this.allMaps[i].playerState.atTime / this.midiFile.Duration);
                return this.allMaps[i];
            }
        }
        index = 0;
        return allMaps[0];
    }

    public MapChild GetEnd()
    {
        if(this.allMaps.Count > 0)
        {
            return this.allMaps[this.allMaps.Count - 1];
        }
        else
        {
            return null;
        }
    }

    public void ChangeColorCheckpoint(int index, bool isReset = false)
    {
        // The index is clamped into range, so with two images an index of 2 colors the second one.
        this.checkPoints[Mathf.Clamp(index, 0, this.checkPoints.Count - 1)].color = isReset ? this.defaultCheckpointColor : this.doneCheckpointColor;
    }

    public static PlayerState GetNextAction()
    {
        // Returns null instead of throwing once the queue is empty.
        if (MapRegenaration.instance.playerActionQueue.Any())
        {
            return MapRegenaration.instance.playerActionQueue.Dequeue();
        }
        return null;
    }
}
