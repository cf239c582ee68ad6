/*
 * When the player enters, this trigger opens a web page in the system browser. Links on the listed
 * host or its subdomains, and one exact listed link, open directly. Any other link is routed
 * through a helper page that also receives the current map's SID.
 */
using System;
using System.Runtime.InteropServices;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Celeste.Mod;



namespace Celeste.Mod.MelbeRel.Triggers;

[CustomEntity("MelbeRel/openURL")]
public class OpenURL : Trigger
{
	private string url;
	private string targeturl;

	/// <summary>
	/// Matches a web link to the exact host or any subdomain; relative or malformed URLs and other
	/// schemes return false.
	/// </summary>
	private static bool IsBralazoDomain(string url)
	{
		if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
			return false;

		// Lowercased so the host comparison ignores case. The leading dot in the suffix check
		// means a host that merely ends in the same letters, without the dot, does not match.
		string host = uri.Host.ToLower();

		return host == "maker-site.example" || host.EndsWith(".maker-site.example");
	}

	public OpenURL(EntityData data, Vector2 offset) : base(data, offset)
	{
		targeturl = data.String("url", "https://maker-site.example/");
	}

	public override void OnEnter(Player player)
	{
		base.OnEnter(player);
		Level level = Scene as Level;

		string currentmap = level.Session.Area.GetSID();
		if (IsBralazoDomain(targeturl) || targeturl == "https://www.youtube.com/watch?v=dQw4w9WgXcQ")
		{
			url = targeturl;
		}
		else // Visiting other sites
		{
			// Both values are percent-encoded; for example, a "/" in the SID is sent as "%2F".
			url = "https://helper.maker-site.example/openurl?url=" + Uri.EscapeDataString(targeturl);
			url += "&map=" + Uri.EscapeDataString(currentmap);

		}
		OpenUrl(url);
	}

	private void OpenUrl(string url)
	{
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) // Windows Op
		{
			// Windows opens the URL through the shell's default handler. Linux and macOS pass it
			// as one argument to xdg-open or open, and other platforms open nothing.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
		}
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) // Linux Op
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "xdg-open", ArgumentList = { url } });
		}
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) // macOS Op
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "open", ArgumentList = { url } });
		}
	}
}
