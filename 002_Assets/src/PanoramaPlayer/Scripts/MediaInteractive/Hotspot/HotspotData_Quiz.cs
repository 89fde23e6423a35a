/*
 * Holds the settings of a quiz hotspot: layout and timing, whether the answers are shuffled, the
 * question text and image, one style shared by all answer buttons, and the list of answers. The
 * constructor creates the question text, the style and an empty answer list, so none of them
 * starts as null.
 */
using System.Collections.Generic;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UI;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    // hotspot type = quiz
    public class HotspotData_Quiz
    {
        public HotspotData_Quiz()
        {
            questionText = new TextContentModel();
            answerStyle = new AnswerStyle();
            answers = new List<AnswerContent>();
        }

        public UILayoutMode layout { get; set; }
        public int resolveTimeMs { get; set; }
        public int showResultTimeMs { get; set; }
        
        public bool shuffleAnswers { get; set; }
        
        public TextContentModel questionText { get; set; }
        public int questionImageSourceId { get; set; }

        public AnswerStyle answerStyle { get; set; }
        public List<AnswerContent> answers { get; set; }
        
        // ------------------
        public class AnswerStyle : TextContentModel
        {
            /// <summary>
            /// AnswerStyle extends TextContentModel, so it inherits the text formatting. It adds a
            /// background color for the active, right and wrong states, and an image id for the
            /// default, active, right and wrong states.
            /// </summary>
            public AnswerStyle()
            {
            }
            
            public Color activeBackgroundColor { get; set; }
            public Color rightBackgroundColor { get; set; }
            public Color wrongBackgroundColor { get; set; }
            
            public int defaultImageSourceId { get; set; }
            public int activeImageSourceId { get; set; }
            public int rightImageSourceId { get; set; }
            public int wrongImageSourceId { get; set; }
        }
    
        /// <summary>
        /// One answer choice. Each answer carries its own isCorrect flag, so shuffling the list
        /// does not change which answer is right.
        /// </summary>
        public class AnswerContent
        {
            public AnswerContent()
            {
            }
            
            public string text { get; set; }
            public bool isCorrect { get; set; }
            /// <summary>
            /// An optional audio source id for this answer, kept as a plain id like the other
            /// source ids in these models.
            /// </summary>
            public int audioSourceId { get; set; }
        }
    }
}
