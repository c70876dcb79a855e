public enum ShipNPC
{
	// Singers
	bandSinger, bandTrumpet, bandGuitar, bandKeys, bandDrums, bandBass, numBandMembers,

	// Other
	bartender = 6, cardDealer, numRoomSpecificNPCs,

	// Male Bar Visitors
	barPatronMale1, barPatronMale2, barPatronMale3,

	// Female Bar Visitors
	barPatronFemale1, barPatronFemale2, barPatronFemale3,

	// Alien Bar Visitors
	barPatronAlien1, barPatronAlien2, barPatronAlien3, barPatronAlien4,
	/// <summary>
	/// numBarPatrons comes right after barPatronAlien6 and is 20.
	/// </summary>
	barPatronAlien5, barPatronAlien6,

	/// <summary>
	/// Count members sit mid-list and take values of their own.
	/// </summary>
	numBarPatrons,
	/// <summary>
	/// Set to 21, one past numBarPatrons.
	/// </summary>
	theStranger = 21
}
