/*
 * Checks the username and password typed into two fields, then posts them as JSON to a login or
 * register endpoint under baseUrl, depending on which button was clicked. Both requests run as
 * coroutines started from the click handler, and failures are reported through errorLabel. A
 * successful login stores the username and the returned access_token in PlayerPrefs and switches
 * pages with a fade. A successful registration stores nothing and shows the same nextPageIndex
 * page directly.
 */
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;

public class AuthPage : MonoBehaviour
{
    public TMP_InputField nameInputField;
    public TMP_InputField passwordInputField;
    public Button continueButton;
    public Button registerButton;
    public TMP_Text errorLabel;

    public PageManager pageManager;
    /// <summary>
    /// The page index passed to pageManager after either a successful login or a successful
    /// registration.
    /// </summary>
    public int nextPageIndex = 1;

    public string baseUrl = "http://203.0.113.10:3713"; // Укажите реальный обработчик на сервере

    void Start()
    {
        errorLabel.text = "";
        continueButton.onClick.AddListener(() => OnContinueClicked(false));
        registerButton.onClick.AddListener(() => OnContinueClicked(true));
    }

    void OnContinueClicked(bool register)
    {
        // Both values are trimmed, so leading or trailing spaces never count toward the password
        // length and are never sent to the server.
        string username = nameInputField.text.Trim();
        string password = passwordInputField.text.Trim();

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            errorLabel.text = "введите имя и пароль!";
            return;
        }

        // The length is checked after trimming: "  abc12 " becomes "abc12", which has five
        // characters and is rejected.
        if (password.Length < 6)
        {
            errorLabel.text = "пароль должен быть от 6 символов!";
            return;
        }

        // The label is cleared before the request starts, so an earlier error does not stay on
        // screen while the request is pending.
        errorLabel.text = "";

        StartCoroutine(register ? Register(username, password) : Login(username, password));
    }

    IEnumerator Login(string username, string password)
    {
        // Отправка на сервер (пример JSON)
        string url = baseUrl + "/auth/login";
        // JsonUtility serializes the public fields of the serializable UserData class below into
        // an object with username and password keys.
        string json = JsonUtility.ToJson(new UserData { username = username, password = password });

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseJson = request.downloadHandler.text;
            Debug.Log("Ответ сервера получен");

            // Предполагаем, что сервер возвращает JSON с полем "access_token"
            var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseJson);
            // The response must contain an access_token key; its value is converted with ToString
            // before it is saved.
            string token = response["access_token"].ToString();

            PlayerPrefs.SetString("username", username);
            PlayerPrefs.SetString("jwt_token", token);

            pageManager.SwitchPageFade(nextPageIndex);
        }
        else
        {
            errorLabel.text = "*неправильный логин или пароль";
        }
    }

    IEnumerator Register(string username, string password)
    {
        // Отправка на сервер (пример JSON)
        string url = baseUrl + "/auth/register";
        string json = JsonUtility.ToJson(new UserData { username = username, password = password });

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        // Success means only that the request finished without a connection or HTTP error; the
        // response body is logged but not parsed.
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Регистрация успешна: " + request.downloadHandler.text);
            pageManager.ShowPage(nextPageIndex);
        }
        else
        {
            errorLabel.text = "Ошибка регистрации: " + request.error;
        }
    }

    [System.Serializable]
    public class UserData
    {
        public string username;
        public string password;
    }
}
