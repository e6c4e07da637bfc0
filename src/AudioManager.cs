/*
 * Plays the game's music and sound effects from one scene component. Music uses two AudioSources
 * taking turns: StartMusicLoop schedules an intro clip on the audio clock, and UpdateMusicLoop,
 * polled every frame, schedules the repeating clip on the other source about a second before each
 * switch time, so playback has no gaps. Changing or stopping music first cancels the pending
 * scheduled source, then fades out the playing one. Each sound-effect group has a private lookup
 * from index to clip, plus public overloads that play it on the shared one-shot source, at a world
 * position, or on a caller's AudioSource. Looping effects such as movement are started and stopped
 * with short fades run as coroutines.
 */
using System;
using System.Collections;
using UnityEngine;

public class AudioManager : MonoBehaviour {

    /// <summary>
    /// Seconds used to fade out the playing music source before new music starts or music stops.
    /// </summary>
    private const float MUSIC_FADE_TIME = 1f;
    /// <summary>
    /// Seconds used to fade looping sound effects in and out. This is kept short so start and stop
    /// feel immediate.
    /// </summary>
    private const float SFX_FADE_TIME = 0.25f;

    /// <summary>
    /// The two music sources alternate: the clip after the current one is always scheduled on the
    /// source not playing now. The chosen source depends on the nextAudioSourceIndex value, which
    /// is 0 or 1.
    /// </summary>
    [SerializeField] private AudioSource musicAudioSource1;
    [SerializeField] private AudioSource musicAudioSource2;
    /// <summary>
    /// Default target for every sound-effect overload that takes no position or source.
    /// StartMovingEnemy and StartMovingPlayer also use it by default, which changes its clip and
    /// volume.
    /// </summary>
    [SerializeField] private AudioSource globalOneShotAudioSource;

    /// <summary>
    /// StartMainMusic uses mainLoopCut as the clip played once at the start and mainLoopWrapped as
    /// the clip repeated after it.
    /// </summary>
    [Header("Music Loops")]
    [SerializeField] private AudioClip mainLoopCut;
    [SerializeField] private AudioClip mainLoopWrapped;

    [Header("Sfx")]
    [SerializeField] private AudioClip angry_1;
    [SerializeField] private AudioClip break_1;
    [SerializeField] private AudioClip break_2;
    [SerializeField] private AudioClip break_3;
    [SerializeField] private AudioClip break_4;
    [SerializeField] private AudioClip detected_1;
    [SerializeField] private AudioClip detected_2;
    [SerializeField] private AudioClip door_close_1;
    [SerializeField] private AudioClip door_close_2;
    [SerializeField] private AudioClip door_open_1;
    [SerializeField] private AudioClip door_open_2;
    [SerializeField] private AudioClip drop_1;
    [SerializeField] private AudioClip electric_sfx_1;
    [SerializeField] private AudioClip electric_sfx_2;
    [SerializeField] private AudioClip electric_sfx_3;
    [SerializeField] private AudioClip electric_sfx_4;
    [SerializeField] private AudioClip electric_sfx_5;
    [SerializeField] private AudioClip electric_sfx_6;
    [SerializeField] private AudioClip gameOver_lose_1;
    [SerializeField] private AudioClip gameOver_win_1;
    [SerializeField] private AudioClip interaction_1;
    [SerializeField] private AudioClip interaction_2;
    [SerializeField] private AudioClip interaction_3;
    [SerializeField] private AudioClip interaction_4;
    [SerializeField] private AudioClip missionStart_1;
    [SerializeField] private AudioClip moving_enemy_1;
    [SerializeField] private AudioClip moving_enemy_2;
    [SerializeField] private AudioClip moving_player_1;
    [SerializeField] private AudioClip pickup_1;
    [SerializeField] public  AudioClip repair_1;
    [SerializeField] private AudioClip repair_2;
    [SerializeField] private AudioClip ui_button_click_1;
    [SerializeField] private AudioClip ui_button_hover_1;
    [SerializeField] private AudioClip water_sfx_1;
    [SerializeField] private AudioClip water_sfx_2;
    [SerializeField] private AudioClip water_sfx_3;
    [SerializeField] private AudioClip dash_sfx;

    /// <summary>
    /// Playback state for one music track: the intro and loop clips, plus the scheduling cursor
    /// that StartMusicLoop and UpdateMusicLoop advance together.
    /// </summary>
    public class LoopInfo {
        public readonly AudioClip startClip;
        public readonly AudioClip loopClip;
        /// <summary>
        /// Audio-clock time (AudioSettings.dspTime) at which the most recently scheduled clip ends
        /// and the next one must start.
        /// </summary>
        public double switchTime;
        /// <summary>
        /// Index (0 or 1) of the music source that receives the next scheduled clip. It flips after
        /// every scheduling step.
        /// </summary>
        public int nextAudioSourceIndex;
        /// <summary>
        /// isActive means the track owns the music sources, including during a fade-out.
        /// useLoopScheduling is turned off as soon as a stop or change begins, so UpdateMusicLoop
        /// stops queuing clips while the fade runs.
        /// </summary>
        public bool isActive;
        public bool useLoopScheduling;

        /// <summary>
        /// Each access builds a new inactive instance with null clips, used as the "no music"
        /// state.
        /// </summary>
        public static LoopInfo Empty => new LoopInfo(null, null);

        public LoopInfo(AudioClip startClip, AudioClip loopClip) {
            this.startClip = startClip;
            this.loopClip = loopClip;
            // With switchTime at MaxValue and scheduling off, UpdateMusicLoop never schedules
            // anything for this instance.
            switchTime = double.MaxValue;
            nextAudioSourceIndex = 0;
            isActive = false;
            useLoopScheduling = false;
        }
    }

    private LoopInfo currentMusicLoopInfo;

    private static AudioManager instance;

    /// <summary>
    /// Lazy lookup of the scene's AudioManager, cached in the static field on first call. Later
    /// calls return the cached object until it is destroyed, since Unity's null comparison then
    /// reports null and the search runs again.
    /// </summary>
    public static AudioManager Get() {
        if (instance == null) {
            instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
        }
        return instance;
    }

    private void Awake() {
        // currentMusicLoopInfo must be non-null before StartMainMusic, because StartMusic reads
        // its isActive flag right away.
        this.currentMusicLoopInfo = LoopInfo.Empty;
        // The mission-start sting plays on the global one-shot source at the same time the music
        // intro is scheduled.
        PlayMissionStart();
        StartMainMusic();
    }

    private void Update() {
        // Polling every frame is what keeps the loop clip queued ahead of the audio clock. If
        // Update stops running, for example because the component is disabled, music ends after
        // the last scheduled clip.
        UpdateMusicLoop();
    }

    //
    // Music
    //

    public void StartMainMusic() {
        // Each call builds a new LoopInfo. StartMusic compares clips, not instances, so calling
        // this again while the main music plays does nothing.
        StartMusic(new LoopInfo(mainLoopCut, mainLoopWrapped));
    }

    /// <summary>
    /// Starts a track, replacing any current one. If nothing is active, it starts at once. If the
    /// same clip pair is active, it returns without restarting. If a different track is active and
    /// still scheduling, the new one starts only after the old one has faded out. If a fade is
    /// already underway (active, but scheduling off), the request is dropped.
    /// </summary>
    private void StartMusic(LoopInfo loopInfo) {
        if (currentMusicLoopInfo.isActive) {
            if (currentMusicLoopInfo.startClip == loopInfo.startClip && currentMusicLoopInfo.loopClip == loopInfo.loopClip) {
                return;
            } else if (currentMusicLoopInfo.useLoopScheduling) {
                // Turning scheduling off first stops UpdateMusicLoop from queuing another clip
                // during the one-second fade.
                currentMusicLoopInfo.useLoopScheduling = false;

                // The next source may already hold a clip scheduled to start later. Stopping it
                // cancels that start, so the old track cannot resume after the fade.
                var nextMusicSource = GetMusicAudioSource(currentMusicLoopInfo.nextAudioSourceIndex);
                if (nextMusicSource.isPlaying) {
                    nextMusicSource.Stop();
                }

                // The source playing now is the one not pointed to by nextAudioSourceIndex, hence
                // 1 minus it.
                var currentMusicSource = GetMusicAudioSource(1 - currentMusicLoopInfo.nextAudioSourceIndex);
                // The new track starts from the fade's callback. The callback reads the field,
                // which still holds the old LoopInfo at that moment. It marks that LoopInfo
                // inactive before StartMusicLoop replaces it.
                StartCoroutine(FadeOut(currentMusicSource, MUSIC_FADE_TIME, () => {
                    currentMusicLoopInfo.isActive = false;
                    StartMusicLoop(loopInfo);
                }));
            }
        } else {
            // With no active track, the new one is scheduled immediately with no fade.
            StartMusicLoop(loopInfo);
        }
    }

    /// <summary>
    /// Fades out the current music using the same cancel-then-fade steps as StartMusic. Calling it
    /// while a fade is already running, or while nothing plays, has no effect. isActive becomes
    /// false only after the fade completes.
    /// </summary>
    public void StopMusic() {
        if (currentMusicLoopInfo.isActive && currentMusicLoopInfo.useLoopScheduling) {
            currentMusicLoopInfo.useLoopScheduling = false;

            var nextMusicSource = GetMusicAudioSource(currentMusicLoopInfo.nextAudioSourceIndex);
            if (nextMusicSource.isPlaying) {
                nextMusicSource.Stop();
            }

            var currentMusicSource = GetMusicAudioSource(1 - currentMusicLoopInfo.nextAudioSourceIndex);
            StartCoroutine(FadeOut(currentMusicSource, MUSIC_FADE_TIME, () => {
                currentMusicLoopInfo.isActive = false;
            }));
        }
    }

    /// <summary>
    /// Installs loopInfo as the current track and schedules its intro clip. Example: dspTime is 5.0
    /// and the intro lasts 8 s. The intro is scheduled at 5.2, switchTime becomes 13.2, and the
    /// index flips from 0 to 1 so the loop clip goes to the other source.
    /// </summary>
    private void StartMusicLoop(LoopInfo loopInfo) {
        // Continues from the previous track's index. After a change, that index points at the
        // source that was just stopped, so the new intro reuses the idle source and not the one
        // that faded out.
        loopInfo.nextAudioSourceIndex = currentMusicLoopInfo.nextAudioSourceIndex;
        currentMusicLoopInfo = loopInfo;
        currentMusicLoopInfo.isActive = true;
        currentMusicLoopInfo.useLoopScheduling = true;
        // The 0.2 s lead gives PlayScheduled time to prepare the clip before its start time
        // arrives on the audio clock.
        currentMusicLoopInfo.switchTime = AudioSettings.dspTime + 0.200;

        var clip = currentMusicLoopInfo.startClip;
        var nextMusicSource = GetMusicAudioSource(currentMusicLoopInfo.nextAudioSourceIndex);
        nextMusicSource.clip = clip;
        nextMusicSource.PlayScheduled(currentMusicLoopInfo.switchTime);
        // Clip length in seconds from its sample count and rate, for example 441000 samples at
        // 44100 Hz gives 10 s. Adding it to the start time gives the exact end, so the next clip
        // starts with no gap.
        double duration = (double)clip.samples / clip.frequency;
        currentMusicLoopInfo.switchTime += duration;
        currentMusicLoopInfo.nextAudioSourceIndex = 1 - currentMusicLoopInfo.nextAudioSourceIndex;
    }

    /// <summary>
    /// Adds the loop clip to the queue whenever the audio clock is within one second of the current
    /// clip's end. Continuing the example: once dspTime passes 12.2, the loop clip is scheduled on
    /// source 1 at 13.2, switchTime advances by the loop's length, and the index flips back to 0.
    /// </summary>
    private void UpdateMusicLoop() {
        if (currentMusicLoopInfo.useLoopScheduling) {
            // Only one clip is scheduled per frame. After that, switchTime moves a full loop
            // length ahead, so for loops longer than a second the check stays false until the next
            // one-second window.
            if (AudioSettings.dspTime > currentMusicLoopInfo.switchTime - 1.000) {
                var clip = currentMusicLoopInfo.loopClip;
                var nextMusicSource = GetMusicAudioSource(currentMusicLoopInfo.nextAudioSourceIndex);
                nextMusicSource.clip = clip;
                // The source receiving this clip was used two clips earlier. By now that clip has
                // finished, so replacing its clip does not cut off audio that is still playing.
                nextMusicSource.PlayScheduled(currentMusicLoopInfo.switchTime);
                double duration = (double)clip.samples / clip.frequency;
                currentMusicLoopInfo.switchTime += duration;
                currentMusicLoopInfo.nextAudioSourceIndex = 1 - currentMusicLoopInfo.nextAudioSourceIndex;
            }
        }
    }

    private AudioSource GetMusicAudioSource(int index) {
        // Any index other than 0 selects the second music source.
        return index == 0 ? musicAudioSource1 : musicAudioSource2;
    }

    //
    // Sfx
    //

    public void PlayAngry(int index = 0, float volume = 1f) {
        // Plays on the shared global one-shot source. The other groups' index-only overloads
        // follow the same pattern.
        PlayAngry(globalOneShotAudioSource, index, volume);
    }

    /// <summary>
    /// Plays through AudioSource.PlayClipAtPoint, which creates a temporary positioned source. The
    /// sound is heard from that world position, not from the global source.
    /// </summary>
    public void PlayAngry(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetAngryClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    /// <summary>
    /// Plays as a one-shot on the caller's source, so that source's position and settings apply and
    /// its current clip keeps playing.
    /// </summary>
    public void PlayAngry(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetAngryClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Maps an index to a clip. Any index without a case, including negative numbers, throws
    /// ArgumentOutOfRangeException instead of falling back to the first clip. This group accepts
    /// only 0.
    /// </summary>
    private AudioClip GetAngryClip(int index = 0) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = angry_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayBreak(int index = 0, float volume = 1f) {
        PlayBreak(globalOneShotAudioSource, index, volume);
    }

    public void PlayBreak(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetBreakClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayBreak(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetBreakClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Valid indexes are 0 to 3, one for each break clip.
    /// </summary>
    private AudioClip GetBreakClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = break_1; break;
            case 1: audioClip = break_2; break;
            case 2: audioClip = break_3; break;
            case 3: audioClip = break_4; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayDetected(int index = 0, float volume = 1f) {
        PlayDetected(globalOneShotAudioSource, index, volume);
    }

    public void PlayDetected(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetDetectedClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayDetected(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetDetectedClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Valid indexes are 0 and 1.
    /// </summary>
    private AudioClip GetDetectedClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = detected_1; break;
            case 1: audioClip = detected_2; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayDoorClose(int index = 0, float volume = 1f) {
        PlayDoorClose(globalOneShotAudioSource, index, volume);
    }

    public void PlayDoorClose(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetDoorCloseClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayDoorClose(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetDoorCloseClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetDoorCloseClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = door_close_1; break;
            case 1: audioClip = door_close_2; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayDoorOpen(int index = 0, float volume = 1f) {
        PlayDoorOpen(globalOneShotAudioSource, index, volume);
    }

    public void PlayDoorOpen(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetDoorOpenClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayDoorOpen(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetDoorOpenClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetDoorOpenClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = door_open_1; break;
            case 1: audioClip = door_open_2; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayDrop(int index = 0, float volume = 1f) {
        PlayDrop(globalOneShotAudioSource, index, volume);
    }

    public void PlayDrop(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetDropClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayDrop(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetDropClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetDropClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = drop_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayElectricSfx(int index = 0, float volume = 1f) {
        PlayElectricSfx(globalOneShotAudioSource, index, volume);
    }

    public void PlayElectricSfx(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetElectricSfxClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayElectricSfx(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetElectricSfxClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Valid indexes are 0 to 5, one for each electric clip.
    /// </summary>
    private AudioClip GetElectricSfxClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = electric_sfx_1; break;
            case 1: audioClip = electric_sfx_2; break;
            case 2: audioClip = electric_sfx_3; break;
            case 3: audioClip = electric_sfx_4; break;
            case 4: audioClip = electric_sfx_5; break;
            case 5: audioClip = electric_sfx_6; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayGameOverLose(int index = 0, float volume = 1f) {
        PlayGameOverLose(globalOneShotAudioSource, index, volume);
    }

    public void PlayGameOverLose(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetGameOverLoseClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayGameOverLose(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetGameOverLoseClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetGameOverLoseClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = gameOver_lose_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayGameOverWin(int index = 0, float volume = 1f) {
        PlayGameOverWin(globalOneShotAudioSource, index, volume);
    }

    public void PlayGameOverWin(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetGameOverWin(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayGameOverWin(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetGameOverWin(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetGameOverWin(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = gameOver_win_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayInteraction(int index = 0, float volume = 1f) {
        PlayInteraction(globalOneShotAudioSource, index, volume);
    }

    public void PlayInteraction(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetInteractionClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayInteraction(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetInteractionClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Valid indexes are 0 to 3.
    /// </summary>
    private AudioClip GetInteractionClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = interaction_1; break;
            case 1: audioClip = interaction_2; break;
            case 2: audioClip = interaction_3; break;
            case 3: audioClip = interaction_4; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    /// <summary>
    /// Awake calls this, so the mission-start clip plays when the component wakes.
    /// </summary>
    public void PlayMissionStart(int index = 0, float volume = 1f) {
        PlayMissionStart(globalOneShotAudioSource, index, volume);
    }

    public void PlayMissionStart(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetMissionStartClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayMissionStart(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetMissionStartClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetMissionStartClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = missionStart_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    /// <summary>
    /// Movement sounds have no position overload, because a looping sound needs a lasting source
    /// that can be stopped later. This default uses the global one-shot source.
    /// </summary>
    public void StartMovingEnemy(int index = 0, float volume = 1f) {
        StartMovingEnemy(globalOneShotAudioSource, index, volume);
    }

    /// <summary>
    /// Starts the looping movement clip on the given source with a fade-in. If the source is
    /// already playing, it is left unchanged.
    /// </summary>
    public void StartMovingEnemy(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetMovingEnemyClip(index);
        if (audioClip != null) {
            StartContinuousSfx(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Fades out whatever the source is playing. The clip is not checked, so any playing source is
    /// stopped.
    /// </summary>
    public void StopMovingEnemy(AudioSource audioSource) {
        StopContinuousSfx(audioSource);
    }

    private AudioClip GetMovingEnemyClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = moving_enemy_1; break;
            case 1: audioClip = moving_enemy_2; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void StartMovingPlayer(int index = 0, float volume = 1f) {
        StartMovingPlayer(globalOneShotAudioSource, index, volume);
    }

    public void StartMovingPlayer(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetMovingPlayerClip(index);
        if (audioClip != null) {
            StartContinuousSfx(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Same behaviour as StopMovingEnemy: a fade-out of whatever the source is playing.
    /// </summary>
    public void StopMovingPlayer(AudioSource audioSource) {
        StopContinuousSfx(audioSource);
    }

    private AudioClip GetMovingPlayerClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = moving_player_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayPickup(int index = 0, float volume = 1f) {
        PlayPickup(globalOneShotAudioSource, index, volume);
    }

    public void PlayPickup(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetPickupClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayPickup(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetPickupClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetPickupClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = pickup_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayRepair(int index = 0, float volume = 1f) {
        PlayRepair(globalOneShotAudioSource, index, volume);
    }

    public void PlayRepair(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetRepairClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayRepair(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetRepairClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Valid indexes are 0 and 1.
    /// </summary>
    private AudioClip GetRepairClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = repair_1; break;
            case 1: audioClip = repair_2; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayUIButtonClick(int index = 0, float volume = 1f) {
        PlayUIButtonClick(globalOneShotAudioSource, index, volume);
    }

    public void PlayUIButtonClick(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetUIButtonClickClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayUIButtonClick(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetUIButtonClickClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetUIButtonClickClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = ui_button_click_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayUIButtonHover(int index = 0, float volume = 1f) {
        PlayUIButtonHover(globalOneShotAudioSource, index, volume);
    }

    public void PlayUIButtonHover(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetUIButtonHoverClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayUIButtonHover(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetUIButtonHoverClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    private AudioClip GetUIButtonHoverClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = ui_button_hover_1; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }

    public void PlayWaterSfx(int index = 0, float volume = 1f) {
        PlayWaterSfx(globalOneShotAudioSource, index, volume);
    }

    public void PlayWaterSfx(Vector3 position, int index = 0, float volume = 1f) {
        var audioClip = GetWaterSfxClip(index);
        if (audioClip != null) {
            PlayOneShotAtPosition(audioClip, position, volume);
        }
    }

    public void PlayWaterSfx(AudioSource audioSource, int index = 0, float volume = 1f) {
        var audioClip = GetWaterSfxClip(index);
        if (audioClip != null) {
            PlayOneShotAtAudioSource(audioClip, audioSource, volume);
        }
    }

    /// <summary>
    /// Valid indexes are 0 to 2.
    /// </summary>
    private AudioClip GetWaterSfxClip(int index) {
        AudioClip audioClip;
        switch (index) {
            case 0: audioClip = water_sfx_1; break;
            case 1: audioClip = water_sfx_2; break;
            case 2: audioClip = water_sfx_3; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
        return audioClip;
    }


    /// <summary>
    /// There is a single dash clip, so these overloads take no index and do no lookup.
    /// </summary>
    public void PlayDashSfx(float volume = 1f)
    {
        PlayDashSfx(globalOneShotAudioSource, volume);
    }

    public void PlayDashSfx(Vector3 position, float volume = 1f)
    {
        // dash_sfx is passed straight through with no null check, unlike the indexed groups.
        PlayOneShotAtPosition(dash_sfx, position, volume);
    }

    public void PlayDashSfx(AudioSource audioSource, float volume = 1f)
    {
        PlayOneShotAtAudioSource(dash_sfx, audioSource, volume);
    }

    //
    // Utility
    //

    private static void StartContinuousSfx(AudioClip audioClip, AudioSource audioSource, float volume = 1f, bool useFading = true) {
        // The playing check stops a second start from restarting the clip or fading it in again.
        // The volume is set before FadeIn because FadeIn reads it as the target volume.
        if (!audioSource.isPlaying) {
            audioSource.clip = audioClip;
            audioSource.volume = volume;
            if (useFading) {
                // Running the coroutine needs a MonoBehaviour. This static method uses the cached
                // instance, so Get must have assigned it earlier.
                instance.StartCoroutine(FadeIn(audioSource, SFX_FADE_TIME));
            } else {
                audioSource.Play();
            }
        }
    }

    /// <summary>
    /// Does nothing if the source is silent. Otherwise it fades out over SFX_FADE_TIME, or stops at
    /// once when useFading is false.
    /// </summary>
    private static void StopContinuousSfx(AudioSource audioSource, bool useFading = true) {
        if (audioSource.isPlaying) {
            if (useFading) {
                instance.StartCoroutine(FadeOut(audioSource, SFX_FADE_TIME));
            } else {
                audioSource.Stop();
            }
        }
    }

    private static void PlayOneShotAtAudioSource(AudioClip audioClip, AudioSource audioSource, float volume = 1f) {
        // PlayOneShot mixes the clip over whatever the source is already playing. It does not
        // replace the source's clip.
        audioSource.PlayOneShot(audioClip, volume);
    }

    private static void PlayOneShotAtPosition(AudioClip audioClip, Vector3 position, float volume = 1f) {
        // The temporary source made by PlayClipAtPoint is removed by Unity once the clip ends, so
        // this needs no cleanup.
        AudioSource.PlayClipAtPoint(audioClip, position, volume);
    }

    /// <summary>
    /// Linear fade to silence over fadeTime seconds, then a stop. It ends early if the source stops
    /// playing on its own. The callback runs after the stop, which is where StartMusic chains the
    /// next track.
    /// </summary>
    private static IEnumerator FadeOut(AudioSource audioSource, float fadeTime, Action onFinishedCallback = null) {
        float startVolume = audioSource.volume;
        while (audioSource.volume > 0 && audioSource.isPlaying) {
            // Each frame removes a share of the starting volume based on frame time. Example: a
            // start volume of 0.8, a fade time of 0.25 and 0.02 s frames remove 0.064 per frame,
            // so the volume reaches zero after about 13 frames.
            audioSource.volume -= startVolume * Time.deltaTime / fadeTime;
            yield return null;
        }
        // The stop comes before the volume is restored. Restoring it first would make the clip
        // audible again at full volume.
        audioSource.Stop();
        // Restoring the volume leaves the source ready for its next play at its old level. Fades
        // only ever change the volume temporarily.
        audioSource.volume = startVolume;
        onFinishedCallback?.Invoke();
    }

    /// <summary>
    /// Linear fade from silence up to the volume the source had on entry, over fadeTime seconds.
    /// Playback starts immediately at volume zero.
    /// </summary>
    private static IEnumerator FadeIn(AudioSource audioSource, float fadeTime, Action onFinishedCallback = null) {
        float endVolume = audioSource.volume;
        audioSource.volume = 0;
        audioSource.Play();
        // Example: a target of 1, a fade time of 0.25 and 1/60 s frames add about 0.067 per frame,
        // reaching full volume in 15 frames. If the source stops during the fade, the loop exits.
        while (audioSource.volume < endVolume && audioSource.isPlaying) {
            audioSource.volume += endVolume * Time.deltaTime / fadeTime;
            yield return null;
        }
        // The last step can overshoot the target, and an early exit leaves the volume short of it.
        // Setting it here gives the exact target volume either way.
        audioSource.volume = endVolume;
        onFinishedCallback?.Invoke();
    }

    /// <summary>
    /// Public helper that plays a clip at a position at full volume. The argument order is
    /// position, then clip, which keeps it apart from the private static overload with the opposite
    /// order.
    /// </summary>
    public void PlayOneShotAtPosition(Vector3 position, AudioClip audioClip)
    {
        AudioSource.PlayClipAtPoint(audioClip, position, 1.0f);
    }
}
