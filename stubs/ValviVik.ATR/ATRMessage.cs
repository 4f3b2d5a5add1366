// Stand-in for the host program's message texts: the ones the plug-in uses.
namespace CommonResources
{
    public static class ATRMessage
    {
        public const string No_ping_response_from_0 = "No ping response from {0}";
        public const string Unable_to_Log_in_to_reader = "Unable to log in to reader";
        public const string Unable_to_logout = "Unable to logout";
        public const string Unable_to_enable_polling = "Unable to enable polling";
        public const string Unable_to_disable_polling = "Unable to disable polling";
        public const string Unable_to_set_host_link = "Unable to set host link";
        public const string Unable_to_set_reader_time = "Unable to set reader time";
        public const string Unable_to_set_New_Tag_notification = "Unable to set New Tag notification";
        public const string Unable_to_set_Tag_Not_Visible_notification = "Unable to set Tag Not Visible notification";
        public const string Unable_to_set_Visibility_Changed_notification = "Unable to set Visibility Changed notification";
        public const string Unable_to_set_Threshold_notification = "Unable to set Threshold notification";
        public const string Unable_to_set_Exception_notification = "Unable to set Exception notification";
        public const string Unable_to_Save_Reader_Configuration = "Unable to save reader configuration";
    }
}
