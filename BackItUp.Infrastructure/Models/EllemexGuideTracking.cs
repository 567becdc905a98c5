/*
 * Holds a guide tracking context built from values passed in. The constructor copies four
 * operation levels, a screen, an error code and two messages into properties whose setters are
 * private, so code outside the class reads them but cannot change them.
 */
using BackItUp.Infrastructure.Interface;

namespace BackItUp.Infrastructure.Models
{
    /// <summary>
    /// A guide tracking context made of given values, for code that is not a screen.
    /// </summary>
    public partial class EllemexGuideTracking : IEllemexGuideTracking
    {
        /// <summary>
        /// Each argument is stored as given: no range is checked, and either string may be null.
        /// </summary>
        public EllemexGuideTracking(int levelOne, int levelTwo, int levelThree, int levelFour, int screen, int error, string extraMessage, string errorMessage)
        {
            this.ContextOperationLevelOne = levelOne;
            this.ContextOperationLevelTwo = levelTwo;
            this.ContextOperationLevelThree = levelThree;
            this.ContextOperationLevelFour = levelFour;
            this.ContextScreen = screen;
            this.ContextError = error;
            this.ExtraMessage = extraMessage;
            this.ErrorMessage = errorMessage;
        }

        public int ContextOperationLevelOne { get; private set; }

        public int ContextOperationLevelTwo { get; private set; }

        public int ContextOperationLevelThree { get; private set; }

        public int ContextOperationLevelFour { get; private set; }

        public int ContextScreen { get; private set; }

        public int ContextError { get; private set; }

        public string ExtraMessage { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
