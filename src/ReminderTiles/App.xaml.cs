using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Text;
using System.Reflection;
using Microsoft.Phone.Tasks;

namespace ReminderTiles
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard XAML initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Idle detection is turned off only under a debugger, because a disabled idle mode
            // keeps the app running and drains the battery.
            if (Debugger.IsAttached)
            {
                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Saving happens on both deactivation and closing, because after deactivation the
            // process may be ended without Closing ever running.
            Model.Current.SaveIfDirty();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            Model.Current.SaveIfDirty();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
            else
            {
                // mask the exception from the user
                e.Handled = true;

                // compose email with diagnostic data, then launch it so the user can see and possibly edit or abort the email
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    MessageBoxResult result = MessageBox.Show("\nAn unexpected problem was encountered.\n\n"
                        + "Would you like to send email to Northwind Labs to inform us of the problem?\n\n"
                        + "If you press OK, you'll have a chance to review the email before it's sent.\n ",
                        "Our Sincere Apologies", MessageBoxButton.OKCancel);

                    if (result == MessageBoxResult.OK)
                    {
                        StringBuilder builder = new StringBuilder(1000);
                        builder.AppendLine("This email is being sent to Northwind Labs to report a problem in Reminder Tiles.");
                        builder.AppendLine();
                        builder.AppendLine("If you'd like, feel free to describe what you were doing when the problem happened:");
                        builder.AppendLine();
                        builder.AppendLine();
                        builder.AppendLine();
                        builder.AppendLine("May we contact you about this problem?\n[_]Yes  [_]No");
                        builder.AppendLine();
                        builder.AppendLine("----- Technical Support Information -----");
                        builder.AppendLine(GetType().Assembly.FullName);
                        // The loop walks the inner-exception chain, putting "--" between entries
                        // but not after the last one.
                        for (Exception ex = e.ExceptionObject; ex != null; ex = ex.InnerException)
                        {
                            builder.AppendLine(ex.ToString());
                            if (ex.InnerException == null) { break; }
                            builder.AppendLine("--");
                        }

                        EmailComposeTask emailComposeTask = new EmailComposeTask();

                        emailComposeTask.To = "support@northwind.example";
                        // Only the outermost exception's type name goes into the subject; the full
                        // chain is in the body.
                        emailComposeTask.Subject = string.Format("Reminder Tiles Error ({0})", e.ExceptionObject.GetType().Name);
                        emailComposeTask.Body = builder.ToString();
                        emailComposeTask.Show();
                    }
                });
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The frame becomes the root visual only after its first navigation, so the splash
            // screen stays up until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
