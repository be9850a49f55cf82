// Who speaks a dialogue line. The value indexes NNDialogue.personages, so the order here is the
// order of that list; McDROID comes first as the default speaker of DialogueManager.
public enum DialoguePersonage {
	McDROID,
	SHUTTLE,
	MONSTER,
	PLANET,
	SOMANTO,
}
