/*
 * One answer to a security question, linked to it by question_id.
 */
namespace WelreRix.Data{
    public class SecurityQuestionAnswer
    {
        public long question_id { get; set; }
        public string answer { get; set; }
    }
}
