/*
 * Shows network and frame-rate figures when the network stats setting is on and the combat UI is
 * absent or not in screenshot mode. Which labels are enabled is recomputed only when that
 * visibility or the multiplayer state changes. While visible, the texts are rewritten every frame,
 * and the host, client and general multiplayer sections each fill their own labels.
 */
using UnityEngine;

public class UINetworkStats : MonoBehaviour
{
	public UILabel pingLabel;

	public UILabel packetLossLabel;

	public UILabel recvLabel;

	public UILabel sendLabel;

	public UILabel fpsLabel;

	/// <summary>
	/// Both start true, so ToggleLabels first runs when the computed state differs from visible
	/// multiplayer.
	/// </summary>
	private bool isVisible = true;

	private bool isInMultiplayer = true;

	private void Update()
	{
		bool visible = Singleton<SettingsManager>.instance.networkStats && (MonoSingleton<CombatUI>.instance == null || !MonoSingleton<CombatUI>.instance.screenshotMode);
		if (visible != this.isVisible || this.isInMultiplayer != MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			this.isInMultiplayer = MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer;
			this.isVisible = visible;
			this.ToggleLabels();
		}
		if (!this.isVisible)
		{
			return;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && this.isInMultiplayer)
		{
			NetHost host = MonoSingletonMultiScene<NetworkManager>.instance.host;
			string clientsText = "Clients:";
			bool firstClient = true;
			foreach (NetPlayer netPlayer in host.playerList)
			{
				if (!netPlayer.local)
				{
					// Each remote client gets a colour tag, its name and its ping in milliseconds,
					// so ping 0.0425 shows as 42.5ms. On the host this list takes over the
					// packet-loss label.
					clientsText = clientsText + ((!firstClient) ? ", " : " ") + string.Format("{2}{0} ({1}ms)[-]", netPlayer.name, (netPlayer.ping * 1000f).ToString("N1"), this.GetConnectionQualityIndicatorColour(netPlayer.connectionQuality));
					firstClient = false;
				}
			}
			this.packetLossLabel.text = clientsText;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			NetStats stats = MonoSingletonMultiScene<NetworkManager>.instance.peer.stats;
			this.pingLabel.text = string.Format("Ping: {0}ms", (MonoSingletonMultiScene<NetworkManager>.instance.client.hostPlayer.ping * 1000f).ToString("N1"));
			// Packet loss is a fraction scaled to percent: 0.0123 shows as 1.2%.
			this.packetLossLabel.text = string.Format("Loss: {0}%", (100f * stats.sentPacketLoss).ToString("N1"));
		}
		if (this.isInMultiplayer)
		{
			NetStats peerStats = MonoSingletonMultiScene<NetworkManager>.instance.peer.stats;
			this.sendLabel.text = string.Format("Out: {0} kB/s ({1} pps)", peerStats.uploadRate.ToString("N1"), peerStats.sentPPS.ToString("N0"));
			this.recvLabel.text = string.Format("In: {0} kB/s ({1} pps)", peerStats.downloadRate.ToString("N1"), peerStats.receivedPPS.ToString("N0"));
		}
		this.fpsLabel.text = string.Format("FPS: {0}", MonoSingletonMultiScene<NetworkManager>.instance.fps.ToString("N0"));
	}

	private void ToggleLabels()
	{
		this.pingLabel.enabled = (this.isVisible && MonoSingletonMultiScene<NetworkManager>.instance.isClient);
		this.packetLossLabel.enabled = (this.isVisible && this.isInMultiplayer);
		this.recvLabel.enabled = (this.isVisible && this.isInMultiplayer);
		this.sendLabel.enabled = (this.isVisible && this.isInMultiplayer);
		this.fpsLabel.enabled = this.isVisible;
	}

	private string GetConnectionQualityIndicatorColour(int quality)
	{
		// Qualities 0 to 2 each get their own colour tag; any other value uses the last one.
		switch (quality)
		{
		case 0:
			return "[FFFFFF]";
		case 1:
			return "[FFFF00]";
		case 2:
			return "[FF7F00]";
		default:
			return "[FF0000]";
		}
	}
}
