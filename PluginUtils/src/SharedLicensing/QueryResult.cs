/*
 * Outcomes a licence query can report: success, no connection, an unknown email, trial activation
 * states, pro licence states and date errors.
 */
namespace SharedLicensing
{
    /// <summary>
    /// The licence server's answers.
    /// </summary>
    public enum QueryResult
    {
        query_successful,
        could_not_make_connection,
        email_does_not_exiist,
        trial_successfully_activated,
        trial_not_successfully_activated,
        trial_already_active,
        pro_version_already_bought,
        yes_pro_version_valid,
        proLicense,
        date_was_not_received_921,
        date_was_not_received_932,
        error_setting_date_942
    }
}
