public class AIReaction { }
