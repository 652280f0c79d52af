/*
 * Opens the helpdesk on an external request, with a screenshot of the current screen as an
 * optional attachment. On the signal it writes a JPEG of the screen to the screenshots directory,
 * then passes the optional path to the HelpdeskViewController on the same GameObject. Any
 * exception, or a file that has not appeared within two seconds, gives an empty option, and the
 * helpdesk still opens without an attachment.
 */
using System;
using System.IO;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace Core.Communicator.Helpdesk
{
using Signals = Supyrb.Signals;

public class HelpdeskExternalOpener : MonoBehaviour
{
	private ExternalOpenHelpdeskSignal _externalOpenHelpdeskSignal;
	
	private static string ScreenshotPath => $"{DirectoryPath.Screenshots}Screenshot.jpg";

	private void Awake()
	{
		Signals.Get(out _externalOpenHelpdeskSignal);
		_externalOpenHelpdeskSignal.AddListener(OnExternalOpenHelpdesk);
	}

	private void OnExternalOpenHelpdesk()
	{
		MakeScreenshotAndOpenPanel().Forget();
	}

	private async UniTask MakeScreenshotAndOpenPanel()
	{
		var localScreenshotPath = await MakeScreenshot();

		var helpdeskViewController = GetComponent<HelpdeskViewController>();
		if (helpdeskViewController)
		{
			helpdeskViewController.OpenExternal(localScreenshotPath);
		}
	}

	private static async UniTask<Opt<string>> MakeScreenshot()
	{
		// The old capture is deleted first, so the File.Exists checks below can only find a file
		// written by this call.
		MightyFileHandler.DeleteFile(ScreenshotPath);
		try
		{
			await CaptureScreenshot(ScreenshotPath);
			// TimeoutWithoutException ends the wait after two seconds without throwing, and the
			// final File.Exists check decides the result.
			await UniTask.WaitUntil(() => File.Exists(ScreenshotPath)).TimeoutWithoutException(TimeSpan.FromSeconds(2));
		}
		catch (Exception exception)
		{
			Debug.LogError(exception);
			return Opt<string>.None();
		}

		return File.Exists(ScreenshotPath) ? ScreenshotPath : Opt<string>.None();
	}

	private static async UniTask CaptureScreenshot(string path)
	{
		// ReadPixels copies what has been rendered, so it has to run after the frame finishes.
		await UniTask.WaitForEndOfFrame();
		var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		var bytes = tex.EncodeToJPG(50);
		await File.WriteAllBytesAsync(path, bytes);
		Destroy(tex);
	}

	private void OnDestroy()
	{
		_externalOpenHelpdeskSignal?.RemoveListener(OnExternalOpenHelpdesk);
	}
}
}
