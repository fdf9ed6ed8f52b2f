/*
 * Error dialog whose text is chosen from the exception. A ClientWebException with ErrorNumber 401
 * gets the authorization-failure text, and 507 gets the cloud storage-space text. Any other
 * number, or any other exception type, gets the generic attachment-publishing text. The exception
 * and this class's logger go to the ErrorForm base constructor, and the chosen text is put in
 * place through FillTextErrorRichBox.
 */
using NLog;
using System;
using WebClientExtensions;

namespace CommonComponents.Forms
{
    public class ErrorFormMeeting : ErrorForm
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly string ErrorMessage401 = 
            "Сбой системы авторизации. Пожалуйста, попробуйте перезапустить Outlook. \r\n" +
            "Если проблема сохранится, необходимо обратиться к системному администратору, предоставив подробную информацию об ошибке";

        private static readonly string ErrorMessage507 =
            "Проблема с доступным пространством для хранения вложений в облаке. \r\n" +
            "Пожалуйста, проверьте состояние хранилища, освободите место и попробуйте повторно сохранить собрание.";

        private static readonly string ErrorMessageDefault =
            "Проблема с публикацией вложения. Пожалуйста, попробуйте повторно сохранить собрание. " +
            "Если проблема сохранится, необходимо обратиться к системному администратору, предоставив подробную информацию об ошибке. \r\n" +
            "Для сохранения собрания в случае повторения ошибки удалите все вложения вручную.";

        /// <summary>
        /// The base constructor runs first, so the message is filled only after ErrorForm has set
        /// itself up with the exception.
        /// </summary>
        public ErrorFormMeeting(Exception ex) : base(ex, Logger)
        {
            switch (ex)
            {
                case ClientWebException clientWebEx:
                    switch (clientWebEx.ErrorNumber)
                    {
                        case 401:
                            FillTextErrorRichBox(ErrorMessage401);
                            break;

                        case 507:
                            FillTextErrorRichBox(ErrorMessage507);
                            break;

                        default:
                            FillTextErrorRichBox(ErrorMessageDefault);
                            break;
                    }
                    break;

                // Exceptions that are not ClientWebException land here whatever their details, so
                // they always show the generic text.
                default:
                    FillTextErrorRichBox(ErrorMessageDefault);
                    break;
            }

        }

    }
}
