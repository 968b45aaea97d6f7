/*
 * Creates Android notification channels and posts local notifications, with one channel, one fixed
 * notification id and one pending-intent request code for each of seven kinds: weigh station,
 * bypass, follow transponder, follow road signs, pull-in, alerts and generic. The constructor runs
 * Init, which registers every channel and also sets the shared manager and context fields that
 * Cancel, CancelAll and every Create method depend on. Each Create method first checks its channel
 * flag and re-runs the channel method if the flag is unset. It then builds a tap intent to
 * MainActivity that carries the title and message, and posts through the shared
 * NotificationManager under that kind's id. Only the alert path loads an image at run time, by
 * rendering Base64 SVG data. The other kinds decode a fixed drawable resource.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using FFImageLoading;
using FFImageLoading.Svg.Platform;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Dependencies;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(LocalNotificationManager))]

namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    /// <summary>
    /// Posts local notifications on one Android channel per alert kind. Each kind uses a fixed
    /// notification id, so a new alert of a kind replaces the one already shown.
    /// </summary>
    public class LocalNotificationManager : ILocalNotificationManager
    {
        /// <summary>
        /// Shared NotificationManager used by Notify, Cancel and CancelAll. It is assigned only
        /// inside the channel methods, so it stays null until one of them has run; the
        /// constructor's Init call makes sure that happens before any public method is used.
        /// </summary>
        private NotificationManager manager;
        /// <summary>
        /// Application context, set together with manager by every channel method. Each builder
        /// reads it through ContextCompat.GetColor to resolve the accent color resource.
        /// </summary>
        private Context context;
        /// <summary>
        /// Per-channel flags, set only after CreateNotificationChannel returns. On API 25 and below
        /// the channel methods return early, so these stay false and every post re-runs its channel
        /// method, which then only refreshes context and manager.
        /// </summary>
        private bool bypassChannelInitialized;
        private bool weighStationChannelInitilized;
        private bool followTransponderChannelInitialized;
        private bool followRoadSignsChannelInitialized;
        private bool pullinChannelInitialized;
        private bool alertsChannelInitialized;
        private bool genericChannelInitialized;

        /// <summary>
        /// Extra keys placed on the MainActivity tap intent by every Create method. Code that reads
        /// the title and message back from that intent has to use these same strings.
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";

        /// <summary>
        /// Registering the channels in the constructor means an instance resolved through the
        /// dependency service can post and cancel right away.
        /// </summary>
        public LocalNotificationManager()
        {
            Init();
        }

        /// <summary>
        /// Init is public and may run again. That is harmless: registering a channel id that
        /// already exists does not change its importance or sound, and it only refreshes the name
        /// and description.
        /// </summary>
        public void Init()
        {
            // The channels must exist before any Notify call. On API 26 and up, a notification
            // posted to an unknown channel is not shown.
            CreateNotificationChannels();
        }

        private void CreateNotificationChannels()
        {
            // The order of these calls does not matter. Each channel method stands alone and sets
            // manager and context itself, so any one of them is enough to make Cancel and Notify
            // usable.
            WeighStationNotificationChannel();
            BypassNotificationChannel();
            FollowTransponderNotificationChannel();
            FollowRoadSignsNotificationChannel();
            PullinNotificationChannel();
            AlertsNotificationChannel();
            GenericNotificationChannel();
        }

        /// <summary>
        /// Takes the Android int id, such as the value a Create method returns. An id with nothing
        /// posted under it matches nothing and has no effect.
        /// </summary>
        public void Cancel(int notificationId)
        {
            manager.Cancel(notificationId);
        }

        public void CancelAll()
        {
            // Removes every notification this app has posted, across all seven kinds, not just one
            // channel.
            manager.CancelAll();
        }

        // Each kind has one fixed notification id, so an update posts that kind's notification again.
        public void UpdateAlertNotification(string notificationId, string title, string message)
        {
            // A null image is passed, so the update always shows the default large icon, even when
            // the first alert carried SVG data. The task is discarded, so this returns before the
            // image load and post finish.
            _ = CreateAlertNotification(title, message, null);
        }

        public void UpdateLocalNotification(string notificationId, string title, string message)
        {
            // Reposts on the genericId channel under GenericId, the same path CreateNotification
            // always takes.
            _ = CreateNotification(title, message);
        }

        public void UpdateApproachingWeighstationNotification(string title, string message, int notifId)
        {
            // Reposts under WeighId. The id returned by the Create call is dropped.
            _ = CreateApproachingWeighStationNotification(title, message);
        }

        /// <summary>
        /// Returns the AlertsId value after posting. With a null or empty imageSource, nothing is
        /// awaited, so the method runs synchronously and returns an already completed task.
        /// </summary>
        public async Task<int> CreateAlertNotification(string title, string message, string imageSource)
        {
            // This is the default large icon. It is used when no image is given.
            var bitmap = BitmapFactory.DecodeResource(Application.Context.Resources, 2131165551);

            // The imageSource must be Base64 SVG data. Text that is not valid Base64 throws
            // FormatException before anything is posted.
            if (!string.IsNullOrEmpty(imageSource))
            {
                using Stream stream = new MemoryStream(Convert.FromBase64String(imageSource));
                // LoadStream expects a stream factory, so the already open MemoryStream is handed
                // back inside a completed task. The SVG is rasterized at 200 by 200, and the using
                // declaration disposes the stream only when the method ends, after this await.
                var currentBitmap = await ImageService.Instance.LoadStream(token => Task.FromResult(stream))
                    .WithCustomDataResolver(new SvgDataResolver(200, 200))
                    .BitmapOptimizations(true)
                    .AsBitmapDrawableAsync();
                // The rendered SVG bitmap replaces the default large icon decoded above.
                bitmap = currentBitmap.Bitmap;
            }

            // Each notification kind has its own request code. Otherwise, a FLAG_ONE_SHOT pending
            // intent from one kind could be matched and reused by another kind.
            short requestCode = 5;
            // Request code 5 pairs with AlertsId here. The other kinds use 0 for weigh station, 1
            // for bypass, 2 for follow transponder, 3 for follow road signs, 4 for pull-in and 6
            // for both generic overloads.
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.AlertsId;

            // The flag is false on API 25 and below, or if registration never completed.
            // Re-running the channel method here also resets manager and context before they are
            // used.
            if (!alertsChannelInitialized)
            {
                AlertsNotificationChannel();
            }

            // Tapping the notification opens MainActivity, with the title and message attached as
            // extras.
            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            // Android 12 and later require the Immutable flag. OneShot lets the tap intent fire
            // only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            // The channel id here must be the same string used when this channel was created.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "alertsId")
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(bitmap)
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            // Build fixes the builder's settings into the Notification. Later builder calls would
            // not change what Notify posts.
            Notification notification = builder.Build();
            // Reusing the fixed AlertsId replaces any alert notification already shown.
            manager.Notify(androidNotificationId, notification);

            // The caller can pass this id to Cancel to remove the alert.
            return androidNotificationId;
        }

        public Task<int> CreateApproachingWeighStationNotification(string title, string message)
        {
            // Drawable resource id for the large icon. It is decoded into a new bitmap on every
            // post.
            int weighStationImageId = 2131165271;

            // Request code 0 is used only for weigh-station notifications, so their pending intent
            // never matches another kind's.
            short requestCode = 0;
            // Posting again under WeighId replaces a weigh-station notification that is still on
            // screen and leaves other kinds untouched.
            int androidNotificationId = (int)Core.Models.Enums.EnotificationId.WeighId;

            if (!weighStationChannelInitilized)
            {
                // This is needed on API 25 and below, where the flag never becomes true. The call
                // then only sets manager and context.
                WeighStationNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            // UpdateCurrent makes an existing pending intent for request code 0 take the new title
            // and message. Android ignores extras when matching pending intents, so without this
            // flag an older intent's extras would be kept.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            // On API 26 and up, the channel's High importance decides how prominently this
            // appears. SetPriority takes effect only on older versions, which have no channels.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "weighId")
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, weighStationImageId))
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            Notification notification = builder.Build();

            manager.Notify(androidNotificationId, notification);

            // Nothing in this method is awaited, so the id is wrapped in an already completed
            // task.
            return Task.FromResult<int>(androidNotificationId);
        }

        /// <summary>
        /// Follows the same steps as the weigh-station method, but with request code 1, BypassId
        /// and the bypassId channel, which was registered with its own sound.
        /// </summary>
        public Task<int> CreateBypassNotification(string title, string message)
        {
            var bypassImageId = 2131165314;

            short requestCode = 1;
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.BypassId;

            // Re-registering is cheap when the channel already exists, because Android keeps the
            // original channel settings.
            if (!bypassChannelInitialized)
            {
                BypassNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);
            // The flags are the same as the other kinds use. Only the request code keeps this
            // pending intent apart from theirs.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            // bypassId has to match the id used in BypassNotificationChannel. If it does not, the
            // notification is dropped on API 26 and up.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "bypassId")
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, bypassImageId))
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            Notification notification = builder.Build();
            // Posting under BypassId replaces any bypass notification still shown, but leaves
            // notifications of other kinds in place.
            manager.Notify(androidNotificationId, notification);

            return Task.FromResult<int>(androidNotificationId);
        }

        /// <summary>
        /// Pull-in notifications use request code 4, PullinId and the pullinId channel, which has
        /// its own sound.
        /// </summary>
        public Task<int> CreatePullInNotification(string title, string message)
        {
            var pullInImageId = 2131165328;

            short requestCode = 4;
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.PullinId;

            if (!pullinChannelInitialized)
            {
                // This also keeps manager and context set on devices below API 26.
                PullinNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            // With request code 4 and UpdateCurrent, a repeated pull-in post refreshes the extras
            // of the same pending intent.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "pullinId")
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, pullInImageId))
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            Notification notification = builder.Build();

            // A pull-in notification already on screen is replaced, because PullinId never
            // changes.
            manager.Notify(androidNotificationId, notification);

            return Task.FromResult<int>(androidNotificationId);
        }

        /// <summary>
        /// Follow-road-signs notifications use request code 3, FollowRoadSignsId and the
        /// followRoadSignsId channel.
        /// </summary>
        public Task<int> CreateFollowSignsNotification(string title, string message)
        {
            var followSignsImageId = 2131165320;

            short requestCode = 3;
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.FollowRoadSignsId;

            if (!followRoadSignsChannelInitialized)
            {
                FollowRoadSignsNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);
            // OneShot lets only the first tap fire this intent. A second tap on a leftover copy
            // would do nothing.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "followRoadSignsId")
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, followSignsImageId))
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            Notification notification = builder.Build();

            // Reposting replaces the previous follow-road-signs notification instead of stacking a
            // new one.
            manager.Notify(androidNotificationId, notification);

            return Task.FromResult<int>(androidNotificationId);
        }

        /// <summary>
        /// Follow-transponder notifications use request code 2, FollowTransponderId and the
        /// followTransponderId channel.
        /// </summary>
        public Task<int> CreateFollowTransponderNotification(string title, string message)
        {
            var followTransponderImageId = 2131165324;

            short requestCode = 2;
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.FollowTransponderId;

            if (!followTransponderChannelInitialized)
            {
                FollowTransponderNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);
            // Request code 2 keeps this pending intent separate from the other kinds, which all
            // target the same MainActivity class.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "followTransponderId")
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, followTransponderImageId))
                .SetColor(ContextCompat.GetColor(context, 2131034343))
                .SetSmallIcon(2131492867)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetAutoCancel(true);

            Notification notification = builder.Build();

            // Posting under FollowTransponderId replaces any earlier follow-transponder
            // notification.
            manager.Notify(androidNotificationId, notification);

            return Task.FromResult<int>(androidNotificationId);
        }

        /// <summary>
        /// Posts on the genericId channel, which users see as Motion, under GenericId.
        /// UpdateLocalNotification also ends up here.
        /// </summary>
        public Task<int> CreateNotification(string title, string message)
        {
            // This is the same drawable the alert method falls back to when no image is given.
            var image = 2131165551;

            // Request code 6 is shared with the dated overload. A post from either overload
            // therefore updates the same pending intent's title and message.
            short requestCode = 6;
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.GenericId;

            if (!genericChannelInitialized)
            {
                GenericNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "genericId")
                             .SetAutoCancel(true)
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, image))
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            Notification notification = builder.Build();

            // Because both overloads share GenericId, a post from either one replaces whatever
            // generic notification is showing.
            manager.Notify(androidNotificationId, notification);

            return Task.FromResult<int>(androidNotificationId);
        }
        /// <summary>
        /// The scheduleDate is not read, so this posts at once, just like the overload without a
        /// date. Both overloads share GenericId and request code 6.
        /// </summary>
        public Task<int> CreateNotification(string title, string message, DateTime scheduleDate)
        {
            // This overload uses the same drawable, request code and id as the overload without a
            // date.
            var image = 2131165551;

            short requestCode = 6;
            var androidNotificationId = (int)Core.Models.Enums.EnotificationId.GenericId;

            if (!genericChannelInitialized)
            {
                GenericNotificationChannel();
            }

            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, requestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "genericId")
                             .SetContentIntent(pendingIntent)
                             .SetContentTitle(title)
                             .SetContentText(message)
                             .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, image))
                             .SetColor(ContextCompat.GetColor(context, 2131034343))
                             .SetSmallIcon(2131492867)
                             .SetPriority(NotificationCompat.PriorityHigh)
                             .SetAutoCancel(true);

            Notification notification = builder.Build();

            // The notification is posted at once, under the same GenericId as the other overload.
            manager.Notify(androidNotificationId, notification);

            return Task.FromResult<int>(androidNotificationId);
        }

        /// <summary>
        /// Every channel method sets context and manager before the SDK check. This keeps them
        /// non-null on API 25 and below too, where no channel is created.
        /// </summary>
        private void WeighStationNotificationChannel()
        {
            // name is the label users see for this channel in system settings. channelId is the
            // string each Create method passes to the builder.
            string name = "Weigh Station";
            string channelId = "weighId";

            string description = "Weigh Station channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            // Notification channels exist only from API 26.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            // The NotificationChannel constructor takes a Java CharSequence, hence the Java string
            // wrapper.
            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            // The importance is raised to High before the channel is registered. The channel is
            // created with that final value.
            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetContentType(AudioContentType.Sonification)
                .SetUsage(AudioUsageKind.Notification)
                .Build();

            // This sound URI is built but never passed to SetSound. The channel therefore keeps
            // the default system sound.
            Android.Net.Uri uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{2131623936}");

            // Vibration is set while the channel is first created. After that, the user's channel
            // settings take over for this id.
            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            // Android keeps a channel's settings after it is first created. Later changes to its
            // sound or importance need a new channel id or a reinstall.
            manager.CreateNotificationChannel(channel);

            // This is reached only on API 26 and up, after registration has completed.
            weighStationChannelInitilized = true;
        }

        /// <summary>
        /// The bypass channel is the first one here to attach a custom sound, using the audio
        /// attributes built below.
        /// </summary>
        private void BypassNotificationChannel()
        {
            string name = "Bypass";
            string channelId = "bypassId";

            string description = "Bypass channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            // Sonification content with Notification usage makes the system play the channel's
            // sound as a notification sound, at the notification volume.
            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetContentType(AudioContentType.Sonification)
                .SetUsage(AudioUsageKind.Notification)
                .Build();

            // android.resource URI of the form scheme, then package name, then numeric resource
            // id, pointing at a resource inside this app's package.
            Android.Net.Uri uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{2131623938}");

            // The custom sound can only be attached here, at creation time. Changing it later has
            // no effect on a channel that already exists.
            channel.SetSound(uri, audioAttributes);
            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            manager.CreateNotificationChannel(channel);

            // This flag lets CreateBypassNotification skip re-registering.
            bypassChannelInitialized = true;
        }

        /// <summary>
        /// Registered with vibration and High importance. No sound is attached, so Android's
        /// default notification sound applies to this channel.
        /// </summary>
        private void FollowTransponderNotificationChannel()
        {
            string name = "Follow Transponder";
            string channelId = "followTransponderId";

            string description = "Follow Transponder channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetContentType(AudioContentType.Sonification)
                .SetUsage(AudioUsageKind.Notification)
                .Build();

            Android.Net.Uri uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{2131623941}");

            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            // Registration is idempotent, so a later call for this id leaves the existing channel
            // as it is.
            manager.CreateNotificationChannel(channel);

            followTransponderChannelInitialized = true;
        }

        /// <summary>
        /// Follow-road-signs channel. It has vibration and High importance, and no sound of its own
        /// is attached.
        /// </summary>
        private void FollowRoadSignsNotificationChannel()
        {
            string name = "Follow Road Signs";
            string channelId = "followRoadSignsId";

            string description = "Follow Road Signs channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetContentType(AudioContentType.Sonification)
                .SetUsage(AudioUsageKind.Notification)
                .Build();

            Android.Net.Uri uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{2131623940}");

            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            // After this call the channel's sound and importance are fixed, as far as this app is
            // concerned, for the life of the install.
            manager.CreateNotificationChannel(channel);

            followRoadSignsChannelInitialized = true;
        }

        /// <summary>
        /// Displayed as Pullins. Like bypass and alerts, this channel carries its own sound.
        /// </summary>
        private void PullinNotificationChannel()
        {
            string name = "Pullins";
            string channelId = "pullinId";

            string description = "Pull In channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetContentType(AudioContentType.Sonification)
                .SetUsage(AudioUsageKind.Notification)
                .Build();

            Android.Net.Uri uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{2131623944}");

            // The custom sound is attached before registration, the only point at which it takes
            // effect.
            channel.SetSound(uri, audioAttributes);
            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            manager.CreateNotificationChannel(channel);

            pullinChannelInitialized = true;
        }

        /// <summary>
        /// The alerts channel carries its own sound and is the channel CreateAlertNotification
        /// posts to.
        /// </summary>
        private void AlertsNotificationChannel()
        {
            string name = "Alerts";
            string channelId = "alertsId";

            string description = "Alerts channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetContentType(AudioContentType.Sonification)
                .SetUsage(AudioUsageKind.Notification)
                .Build();

            Android.Net.Uri uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{2131623942}");

            // Uses the same notification-usage audio attributes as the other channels that carry a
            // custom sound.
            channel.SetSound(uri, audioAttributes);
            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            manager.CreateNotificationChannel(channel);

            alertsChannelInitialized = true;
        }

        /// <summary>
        /// This channel is shown to the user as "Motion", but its id is "genericId". The id is what
        /// CreateNotification posts to.
        /// </summary>
        private void GenericNotificationChannel()
        {
            string name = "Motion";
            string channelId = "genericId";

            string description = "Generic channel description";

            context = Application.Context;
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            Java.Lang.String nameString = new Java.Lang.String(name);
            var importance = NotificationImportance.Default;

            NotificationChannel channel = new NotificationChannel(channelId, nameString, importance)
            {
                Description = description,
            };

            // This channel sets no audio attributes or sound, so Android's default notification
            // sound applies.
            channel.EnableVibration(true);
            channel.Importance = NotificationImportance.High;
            manager.CreateNotificationChannel(channel);

            // Both CreateNotification overloads check this flag before posting to genericId.
            genericChannelInitialized = true;
        }
    }
}
