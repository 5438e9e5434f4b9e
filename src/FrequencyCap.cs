/*
 * Serializable models for ad frequency limits: a cap size paired with a cool-down, and that cap
 * paired with a starting minute of the day.
 */
using System;

//Model of an ad frequency cap
[Serializable]
public class FrequencyCap
{
	//coolDown: The duration before the Frequency cap of ads can be rebuilt after it has reached capSize
	//capSize: Number of ads that can be played before the cap of ads is reached
    public TimeSpan coolDown;
    /// <summary>
    /// The initializer runs first, but the constructor always overwrites it.
    /// </summary>
    public long capSize = 0;

	public FrequencyCap(TimeSpan _coolDown, long _capSize)
	{
        coolDown = _coolDown;
		capSize = _capSize;
	}
}

//Model to represent a range of minutes and a Frequency cap can be used within in one day
[Serializable]
public class FrequencyCapOfStartingMinute
{
	//startingMinute: Starting minute for a range of minutes a player with a Frequency cap
	//frequencyCap: The model with the frequency cap settings
    public long startingMinute;
    /// <summary>
    /// Stores a reference to the passed cap, so later changes to that FrequencyCap are seen here.
    /// </summary>
    public FrequencyCap frequencyCap;

	public FrequencyCapOfStartingMinute(long _startingMinute, FrequencyCap _frequencyCap)
	{
		startingMinute = _startingMinute;
		frequencyCap = _frequencyCap;
	}

}
