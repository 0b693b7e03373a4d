public class AICondition { }
