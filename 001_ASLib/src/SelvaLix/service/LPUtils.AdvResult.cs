/*
 * Writes one debug log line with the return code, error message, ack, activation state, validation
 * dates, keys and additional data of a web service result, labelled with the context text.
 */
namespace SelvaLix.service
{
    public static partial class LPUtils
    {
        /// <summary>
        /// logs the content of a result of the web service
        /// </summary>
        public static void logCallAdvResult(LPAdvResult result, string ctx)
        {
            // A null result gets its own "none" line rather than failing on the field reads below.
            if (result == null)
            {
                log.Debug(string.Format("Result of {0}: none", ctx));
                return;
            }
            log.Debug(string.Format("Result of {0}: Returncode={1}, Errormessage={2}, Ack={3}, NewWebActivationState={4}, NextValidation={5}, EndValidation={6}, Keys={7}, Additional={8}",
                ctx, result.Returncode, result.Errormessage, result.Ack, result.NewWebActivationState, result.NextValidation, result.EndValidation, result.Keys, result.Additional));
        }
    }
}
