/*
 * Runs the HUD and the game flow. It restores the saved volume and mouse settings, fills the
 * visibility meter until the game is lost, toggles pause with Escape and shows the win or lose
 * panel. Pausing and game over both stop time with timeScale 0 and unlock the cursor; resume and
 * exit set timeScale back to 1. Win and lose share isGameOver, so only the first of them takes
 * effect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class UiManager : MonoBehaviour
{
    [Header("Settings")]
    public float visibilityMeterMaxValue = 100f;
    
    [Header("Scene References")]
    public Slider visibilityMeter;
    public GameObject pauseMenuPanel;
    public GameObject winPanel;
    public GameObject losePanel;
    public Slider audioSliderRef;
    public Slider dpiSliderRef;
    
    private bool isGameOver;
    private AudioManager audioManager;
    private PlayerController playerController;
    private static UiManager instance;
    
    public static UiManager Get()
    {
        if (instance == null)
        {
            instance = (UiManager)FindObjectOfType(typeof(UiManager));
        }
        return instance;
    }

    private void Awake()
    {
        audioManager = AudioManager.Get();
        playerController = PlayerController.Get();
        // The cursor stays locked during play and is freed only on pause or game over.
        Cursor.lockState = CursorLockMode.Locked;
        
        audioSliderRef.value = PlayerPrefs.GetFloat("SettingsAudioVolume", 0.3f);
        dpiSliderRef.value = PlayerPrefs.GetFloat("SettingsDPI", 1200f);
        
        // Volume is the square of the slider value; the 0.3 default gives 0.09.
        AudioListener.volume = audioSliderRef.value * audioSliderRef.value; 
        playerController.mouseSensitivity = dpiSliderRef.value;

        visibilityMeter.value = 0;
        visibilityMeter.maxValue = visibilityMeterMaxValue;
    }
    
    private void Update()
    {
        // Escape does nothing once either end panel is showing.
        if (winPanel.activeSelf || losePanel.activeSelf)
        {
            return;
        }
        
        if (Input.GetKeyDown(KeyCode.Escape) && !pauseMenuPanel.activeSelf)
        {
            PauseGame();
        }
        else if (Input.GetKeyDown(KeyCode.Escape) && pauseMenuPanel.activeSelf)
        {
            ResumeGame();
        }
    }
    
    public void ChangeVisibilityMeter(float value)
    {
        // Amounts add up, and negative ones lower the meter. The slider clamps its value to its
        // range, and reaching the maximum of 100 by default loses the game.
        visibilityMeter.value += value;

        if (visibilityMeter.value >= visibilityMeterMaxValue)
        {
            LoseGame();
        }
    }
    
    public void OnValueChangedAudio(float newValue)
    {
        AudioListener.volume = newValue * newValue;
        // Stores the raw slider value; Awake squares it again when it loads.
        PlayerPrefs.SetFloat("SettingsAudioVolume", newValue);
    }
    
    public void OnValueChangedDPI(float newValue)
    {
        playerController.mouseSensitivity = newValue;
        PlayerPrefs.SetFloat("SettingsDPI", newValue);
    }

    private void PauseGame()
    {
        audioManager.PlayUIButtonClick(0, 1f);
        Cursor.lockState = CursorLockMode.None;
        pauseMenuPanel.SetActive(true);
        // With timeScale 0, FixedUpdate stops and scaled deltaTime is zero, so movement, turning,
        // dash timers and door waits all halt.
        Time.timeScale = 0;
    }

    public void ResumeGame()
    {
        audioManager.PlayUIButtonClick(0, 1f);
        Cursor.lockState = CursorLockMode.Locked;
        pauseMenuPanel.SetActive(false);
        Time.timeScale = 1;
    }

    private void LoseGame()
    {
        // This guard means a later call to either ending does nothing once the game has ended.
        if (isGameOver)
        {
            return;
        }

        isGameOver = true;
        Cursor.lockState = CursorLockMode.None;
        losePanel.SetActive(true);
        audioManager.PlayGameOverLose(0, 0.5f);

        Time.timeScale = 0;
    }

    public void WinGame()
    {
        if (isGameOver)
        {
            return;
        }

        isGameOver = true;
        Cursor.lockState = CursorLockMode.None;
        winPanel.SetActive(true);
        audioManager.PlayGameOverWin(0, 0.5f);

        Time.timeScale = 0;
    }
    
    public void ExitGame()
    {
        // timeScale is global and survives scene loads, so it is reset before loading scene 0.
        Time.timeScale = 1;
        audioManager.PlayUIButtonClick(0, 1f);
        SceneManager.LoadScene(0);
    }
}
