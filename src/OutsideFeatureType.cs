/// <summary>
/// Special features an outdoor area can include; none is zero and numFeatures equals 5.
/// </summary>
public enum OutsideFeatureType
{
    none,
    manualRooms,
    nodeMapBunker,
	bossSingleRoomBunker,
	bossMultipleRoomBunker,
	numFeatures
}
