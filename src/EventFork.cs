/// <summary>
/// Holds weighted EventActionList options for one branch point; options with weight zero enter with
/// weight 1, and the fork counts as random once any option has a nonzero weight, so weights 0 and 3
/// give entries 1 and 3 and a random fork.
/// </summary>
public class EventFork{

	WeightedList<EventActionList> forkOptions;

	bool isRandomFork; // randomly choose on of the options?
	int forkIndex;

	public EventFork(){
		forkOptions = new WeightedList<EventActionList>();
	}

	#region accessors

	public WeightedList<EventActionList> options { get {return forkOptions;}}
	public bool randomFork {get {return isRandomFork;}}
	public int index {get {return forkIndex;} }

	#endregion

	public void AddOption(EventActionList option){
        forkOptions.Add(option, option.weight != 0 ? option.weight : 1);
        isRandomFork = isRandomFork || option.weight != 0;	// fork is weighted if at least 1 option is weighted
	}

	public EventActionList GetRandomOption(){
		return forkOptions.GetRandom();
	}

	public EventFork Clone(RandomEvent e){
		EventFork c = new EventFork();
		for(int i = 0; i < forkOptions.itemArray.Length; i++){
			EventActionList option = forkOptions.itemArray[i].item;
			c.forkOptions.Add(option.Clone(e), option.weight != 0 ? option.weight : 1);
		}
		// Sums are recalculated once, after all cloned options are added.
		c.forkOptions.CalculateWeightSums();
		c.isRandomFork = this.isRandomFork;
		c.forkIndex = this.forkIndex;
		return c;
	}

	public void SetIndex(int index){
		forkIndex = index;
	}
}
