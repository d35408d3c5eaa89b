/*
 * Groups three survey shapes as nested classes. Survey holds its questions and a success flag,
 * SurveyQuestion holds one question, and SurveyResult records one answer for a location and date.
 */
using System;
using System.Collections.Generic;

namespace MelsaFen.Model.Api.Response
{
    public class DynamicSurveyResponse
    {
        public class Survey
        {
            public Int16 SurveyId { get; set; }
            public List<SurveyQuestion> Questions { get; set; }
            public bool Success { get; set; }
        }
        /// <summary>
        /// QuestionNumber and QuestionType are bytes, limited to 0–255. PossibleAnswers is one
        /// string rather than a list.
        /// </summary>
        public class SurveyQuestion
        {
            public string LangId { get; set; }
            public byte QuestionNumber { get; set; }
            public byte QuestionType { get; set; }
            public string QuestionText { get; set; }
            public string PossibleAnswers { get; set; }
        }
        /// <summary>
        /// Here the same numbers are Int16, so copying them from SurveyQuestion widens implicitly,
        /// but copying back to a byte needs an explicit cast.
        /// </summary>
        public class SurveyResult
        {
            public Int16 SurveyId { get; set; }
            public int LocationId { get; set; }
            public Int16 QuestionNumber { get; set; }
            public Int16 QuestionType { get; set; }
            public string Answer { get; set; }
            public DateTime Date { get; set; }
        }
    }
}
