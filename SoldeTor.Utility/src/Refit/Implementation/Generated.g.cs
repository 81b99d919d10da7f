#pragma warning disable
namespace Refit.Implementation
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class Generated
    {
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityAPIIConfigurationRestService
            : global::SoldeTor.Utility.API.IConfigurationRestService
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityAPIIConfigurationRestService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Guid) };

            

            public async global::System.Threading.Tasks.Task<global::WebClientApi.Dto.Configuration.ReplyDtos.CollaborationSectionReplyDto> GetCollaborationSection(global::System.Guid userGuid)
            {
                var ______arguments = new object[] { userGuid };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCollaborationSection", ______typeParameters);
                return await (global::System.Threading.Tasks.Task<global::WebClientApi.Dto.Configuration.ReplyDtos.CollaborationSectionReplyDto>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Guid) };
            async global::System.Threading.Tasks.Task<global::WebClientApi.Dto.Configuration.ReplyDtos.CollaborationSectionReplyDto> global::SoldeTor.Utility.API.IConfigurationRestService.GetCollaborationSection(global::System.Guid userGuid)
            {
                var ______arguments = new object[] { userGuid };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCollaborationSection", ______typeParameters0);
                return await (global::System.Threading.Tasks.Task<global::WebClientApi.Dto.Configuration.ReplyDtos.CollaborationSectionReplyDto>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.Server.ClientApiDtos.VersionDto> GetVersion()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetVersion", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.Server.ClientApiDtos.VersionDto>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.Server.ClientApiDtos.VersionDto> global::SoldeTor.Utility.API.IConfigurationRestService.GetVersion()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetVersion", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.Server.ClientApiDtos.VersionDto>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityAPIIHealthRestService
            : global::SoldeTor.Utility.API.IHealthRestService
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityAPIIHealthRestService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Guid) };

            public async global::System.Threading.Tasks.Task Ping(global::System.Guid sessionGuid)
            {
                var ______arguments = new object[] { sessionGuid };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Ping", ______typeParameters);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Guid) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.IHealthRestService.Ping(global::System.Guid sessionGuid)
            {
                var ______arguments = new object[] { sessionGuid };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Ping", ______typeParameters0);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task HealthCheck()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("HealthCheck", global::System.Array.Empty<global::System.Type>());
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.IHealthRestService.HealthCheck()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("HealthCheck", global::System.Array.Empty<global::System.Type>());
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityAPIIContactRestService2
            : global::SoldeTor.Utility.API.IContactRestService2
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityAPIIContactRestService2(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactListLiteReply> GetContactsLite()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContactsLite", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactListLiteReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactListLiteReply> global::SoldeTor.Utility.API.IContactRestService2.GetContactsLite()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContactsLite", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactListLiteReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoReply> GetContactPhoto(global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContactPhoto", ______typeParameters);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoReply> global::SoldeTor.Utility.API.IContactRestService2.GetContactPhoto(global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContactPhoto", ______typeParameters0);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactPhotoReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteReply> GetContactItemLite(global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContactItemLite", ______typeParameters1);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteReply> global::SoldeTor.Utility.API.IContactRestService2.GetContactItemLite(global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContactItemLite", ______typeParameters2);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetContactItemLiteReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityServerAPIV2IPresenceRestService2
            : global::SoldeTor.Utility.Server.API.V2.IPresenceRestService2
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityServerAPIV2IPresenceRestService2(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceReply> GetCurrentPresence(global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCurrentPresence", ______typeParameters);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceReply> SubscribePresence(global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SubscribePresence", ______typeParameters0);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceReply> UnsubscribePresence(global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UnsubscribePresence", ______typeParameters1);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceReply> global::SoldeTor.Utility.Server.API.V2.IPresenceRestService2.GetCurrentPresence(global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCurrentPresence", ______typeParameters2);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCurrentPresenceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceReply> global::SoldeTor.Utility.Server.API.V2.IPresenceRestService2.SubscribePresence(global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SubscribePresence", ______typeParameters3);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SubscribePresenceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceReply> global::SoldeTor.Utility.Server.API.V2.IPresenceRestService2.UnsubscribePresence(global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UnsubscribePresence", ______typeParameters4);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityAPIITelephonyAnswer
            : global::SoldeTor.Utility.API.ITelephonyAnswer
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityAPIITelephonyAnswer(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.AnswerRequest) };

            public async global::System.Threading.Tasks.Task Answer(global::SoldeTor.Utility.ClientApiDtos.AnswerRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Answer", ______typeParameters);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.AnswerRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyAnswer.Answer(global::SoldeTor.Utility.ClientApiDtos.AnswerRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Answer", ______typeParameters0);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityAPIITelephonyRestService2
            : global::SoldeTor.Utility.API.ITelephonyRestService2
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityAPIITelephonyRestService2(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneForMobileRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneReply> OpenSoftphoneForMobile(global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneForMobileRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("OpenSoftphoneForMobile", ______typeParameters);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.CloseSoftphoneRequest) };

            public async global::System.Threading.Tasks.Task CloseSoftphone(global::SoldeTor.Utility.ClientApiDtos.CloseSoftphoneRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CloseSoftphone", ______typeParameters0);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task CloseAllSoftphones()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CloseAllSoftphones", global::System.Array.Empty<global::System.Type>());
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.DialRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.DialReply> Dial(global::SoldeTor.Utility.ClientApiDtos.DialRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Dial", ______typeParameters1);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.DialReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.DropRequest) };

            public async global::System.Threading.Tasks.Task Drop(global::SoldeTor.Utility.ClientApiDtos.DropRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Drop", ______typeParameters2);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcOfferRequest) };

            public async global::System.Threading.Tasks.Task SendWebRtcOffer(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcOfferRequest payload)
            {
                var ______arguments = new object[] { payload };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SendWebRtcOffer", ______typeParameters3);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcAnswerRequest) };

            public async global::System.Threading.Tasks.Task SendWebRtcAnswer(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcAnswerRequest payload)
            {
                var ______arguments = new object[] { payload };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SendWebRtcAnswer", ______typeParameters4);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.ConfirmSdpReceivedRequest) };

            public async global::System.Threading.Tasks.Task ConfirmSdpReceived(global::SoldeTor.Utility.ClientApiDtos.ConfirmSdpReceivedRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConfirmSdpReceived", ______typeParameters5);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetCallStateRequest) };

            public async global::System.Threading.Tasks.Task SetCallState(global::SoldeTor.Utility.ClientApiDtos.SetCallStateRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetCallState", ______typeParameters6);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallReply> GetCall(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCall", ______typeParameters7);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.Call[]> GetCalls()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCalls", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.Call[]>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.CallState> GetCallState(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCallState", ______typeParameters8);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.CallState>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.RegisterPushSubscriptionRequest) };

            public async global::System.Threading.Tasks.Task RegisterPushSubscription(global::SoldeTor.Utility.ClientApiDtos.RegisterPushSubscriptionRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("RegisterPushSubscription", ______typeParameters9);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters10 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.UnregisterPushSubscriptionRequest) };

            public async global::System.Threading.Tasks.Task UnregisterPushSubscription(global::SoldeTor.Utility.ClientApiDtos.UnregisterPushSubscriptionRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UnregisterPushSubscription", ______typeParameters10);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task KeepSoftphoneAlive()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("KeepSoftphoneAlive", global::System.Array.Empty<global::System.Type>());
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters11 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.AddCallLogEntryRequest) };

            public async global::System.Threading.Tasks.Task AddCallLogEntry(global::SoldeTor.Utility.ClientApiDtos.AddCallLogEntryRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AddCallLogEntry", ______typeParameters11);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetSoftphoneStateReply> GetSoftphoneState()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSoftphoneState", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetSoftphoneStateReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters12 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.ConfirmPingReceivedRequest) };

            public async global::System.Threading.Tasks.Task ConfirmPingReceived(global::SoldeTor.Utility.ClientApiDtos.ConfirmPingReceivedRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConfirmPingReceived", ______typeParameters12);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters13 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationReply> StartSdpRenegotiation(global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("StartSdpRenegotiation", ______typeParameters13);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ResetUserReply> ResetUser()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ResetUser", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ResetUserReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters14 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.HoldRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.HoldReply> Hold(global::SoldeTor.Utility.ClientApiDtos.HoldRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Hold", ______typeParameters14);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.HoldReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters15 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.UnholdRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnholdReply> Unhold(global::SoldeTor.Utility.ClientApiDtos.UnholdRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Unhold", ______typeParameters15);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnholdReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters16 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.BlindTransferRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.BlindTransferReply> BlindTransfer(global::SoldeTor.Utility.ClientApiDtos.BlindTransferRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("BlindTransfer", ______typeParameters16);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.BlindTransferReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters17 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.RedirectRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.RedirectReply> Redirect(global::SoldeTor.Utility.ClientApiDtos.RedirectRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Redirect", ______typeParameters17);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.RedirectReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters18 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.StartConsultationRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartConsultationReply> StartConsultation(global::SoldeTor.Utility.ClientApiDtos.StartConsultationRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("StartConsultation", ______typeParameters18);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartConsultationReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters19 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferReply> ConsultationTransfer(global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConsultationTransfer", ______typeParameters19);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters20 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SwapHoldRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SwapHoldReply> SwapHold(global::SoldeTor.Utility.ClientApiDtos.SwapHoldRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SwapHold", ______typeParameters20);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SwapHoldReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetActiveTelephonyDeviceReply> GetActiveTelephonyDevice()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActiveTelephonyDevice", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetActiveTelephonyDeviceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetTelephonyDevicesReply> GetTelephonyDevices()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetTelephonyDevices", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetTelephonyDevicesReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters21 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsReply> GetCallForwardings(global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCallForwardings", ______typeParameters21);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters22 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingReply> SetCallForwarding(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetCallForwarding", ______typeParameters22);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters23 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeReply> SetCallForwardingFollowMe(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetCallForwardingFollowMe", ______typeParameters23);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters24 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceReply> SetActiveTelephonyDevice(global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetActiveTelephonyDevice", ______typeParameters24);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetParallelRingingReply> GetParallelRinging()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetParallelRinging", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetParallelRingingReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters25 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingReply> SetParallelRinging(global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetParallelRinging", ______typeParameters25);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters26 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneForMobileRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneReply> global::SoldeTor.Utility.API.ITelephonyRestService2.OpenSoftphoneForMobile(global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneForMobileRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("OpenSoftphoneForMobile", ______typeParameters26);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.OpenSoftphoneReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters27 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.CloseSoftphoneRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.CloseSoftphone(global::SoldeTor.Utility.ClientApiDtos.CloseSoftphoneRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CloseSoftphone", ______typeParameters27);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.CloseAllSoftphones()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CloseAllSoftphones", global::System.Array.Empty<global::System.Type>());
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters28 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.DialRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.DialReply> global::SoldeTor.Utility.API.ITelephonyRestService2.Dial(global::SoldeTor.Utility.ClientApiDtos.DialRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Dial", ______typeParameters28);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.DialReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters29 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.DropRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.Drop(global::SoldeTor.Utility.ClientApiDtos.DropRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Drop", ______typeParameters29);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters30 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcOfferRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.SendWebRtcOffer(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcOfferRequest payload)
            {
                var ______arguments = new object[] { payload };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SendWebRtcOffer", ______typeParameters30);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters31 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcAnswerRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.SendWebRtcAnswer(global::SoldeTor.Utility.ClientApiDtos.SendWebRtcAnswerRequest payload)
            {
                var ______arguments = new object[] { payload };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SendWebRtcAnswer", ______typeParameters31);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters32 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.ConfirmSdpReceivedRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.ConfirmSdpReceived(global::SoldeTor.Utility.ClientApiDtos.ConfirmSdpReceivedRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConfirmSdpReceived", ______typeParameters32);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters33 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetCallStateRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.SetCallState(global::SoldeTor.Utility.ClientApiDtos.SetCallStateRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetCallState", ______typeParameters33);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters34 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallReply> global::SoldeTor.Utility.API.ITelephonyRestService2.GetCall(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCall", ______typeParameters34);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.Call[]> global::SoldeTor.Utility.API.ITelephonyRestService2.GetCalls()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCalls", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.Call[]>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters35 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.CallState> global::SoldeTor.Utility.API.ITelephonyRestService2.GetCallState(global::SoldeTor.Utility.ClientApiDtos.GetCallRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCallState", ______typeParameters35);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.CallState>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters36 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.RegisterPushSubscriptionRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.RegisterPushSubscription(global::SoldeTor.Utility.ClientApiDtos.RegisterPushSubscriptionRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("RegisterPushSubscription", ______typeParameters36);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters37 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.UnregisterPushSubscriptionRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.UnregisterPushSubscription(global::SoldeTor.Utility.ClientApiDtos.UnregisterPushSubscriptionRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UnregisterPushSubscription", ______typeParameters37);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.KeepSoftphoneAlive()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("KeepSoftphoneAlive", global::System.Array.Empty<global::System.Type>());
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters38 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.AddCallLogEntryRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.AddCallLogEntry(global::SoldeTor.Utility.ClientApiDtos.AddCallLogEntryRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AddCallLogEntry", ______typeParameters38);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetSoftphoneStateReply> global::SoldeTor.Utility.API.ITelephonyRestService2.GetSoftphoneState()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSoftphoneState", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetSoftphoneStateReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters39 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.ConfirmPingReceivedRequest) };
            async global::System.Threading.Tasks.Task global::SoldeTor.Utility.API.ITelephonyRestService2.ConfirmPingReceived(global::SoldeTor.Utility.ClientApiDtos.ConfirmPingReceivedRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConfirmPingReceived", ______typeParameters39);
                await (global::System.Threading.Tasks.Task)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters40 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationReply> global::SoldeTor.Utility.API.ITelephonyRestService2.StartSdpRenegotiation(global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("StartSdpRenegotiation", ______typeParameters40);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartSdpRenegotiationReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ResetUserReply> global::SoldeTor.Utility.API.ITelephonyRestService2.ResetUser()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ResetUser", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ResetUserReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters41 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.HoldRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.HoldReply> global::SoldeTor.Utility.API.ITelephonyRestService2.Hold(global::SoldeTor.Utility.ClientApiDtos.HoldRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Hold", ______typeParameters41);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.HoldReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters42 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.UnholdRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnholdReply> global::SoldeTor.Utility.API.ITelephonyRestService2.Unhold(global::SoldeTor.Utility.ClientApiDtos.UnholdRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Unhold", ______typeParameters42);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.UnholdReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters43 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.BlindTransferRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.BlindTransferReply> global::SoldeTor.Utility.API.ITelephonyRestService2.BlindTransfer(global::SoldeTor.Utility.ClientApiDtos.BlindTransferRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("BlindTransfer", ______typeParameters43);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.BlindTransferReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters44 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.RedirectRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.RedirectReply> global::SoldeTor.Utility.API.ITelephonyRestService2.Redirect(global::SoldeTor.Utility.ClientApiDtos.RedirectRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("Redirect", ______typeParameters44);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.RedirectReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters45 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.StartConsultationRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartConsultationReply> global::SoldeTor.Utility.API.ITelephonyRestService2.StartConsultation(global::SoldeTor.Utility.ClientApiDtos.StartConsultationRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("StartConsultation", ______typeParameters45);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.StartConsultationReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters46 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferReply> global::SoldeTor.Utility.API.ITelephonyRestService2.ConsultationTransfer(global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConsultationTransfer", ______typeParameters46);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.ConsultationTransferReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters47 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SwapHoldRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SwapHoldReply> global::SoldeTor.Utility.API.ITelephonyRestService2.SwapHold(global::SoldeTor.Utility.ClientApiDtos.SwapHoldRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SwapHold", ______typeParameters47);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SwapHoldReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetActiveTelephonyDeviceReply> global::SoldeTor.Utility.API.ITelephonyRestService2.GetActiveTelephonyDevice()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActiveTelephonyDevice", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetActiveTelephonyDeviceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetTelephonyDevicesReply> global::SoldeTor.Utility.API.ITelephonyRestService2.GetTelephonyDevices()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetTelephonyDevices", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetTelephonyDevicesReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters48 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsReply> global::SoldeTor.Utility.API.ITelephonyRestService2.GetCallForwardings(global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCallForwardings", ______typeParameters48);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetCallForwardingsReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters49 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingReply> global::SoldeTor.Utility.API.ITelephonyRestService2.SetCallForwarding(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetCallForwarding", ______typeParameters49);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters50 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeReply> global::SoldeTor.Utility.API.ITelephonyRestService2.SetCallForwardingFollowMe(global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetCallForwardingFollowMe", ______typeParameters50);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetCallForwardingFollowMeReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters51 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceReply> global::SoldeTor.Utility.API.ITelephonyRestService2.SetActiveTelephonyDevice(global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetActiveTelephonyDevice", ______typeParameters51);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetParallelRingingReply> global::SoldeTor.Utility.API.ITelephonyRestService2.GetParallelRinging()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetParallelRinging", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetParallelRingingReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters52 = new global::System.Type[] { typeof(global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingReply> global::SoldeTor.Utility.API.ITelephonyRestService2.SetParallelRinging(global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetParallelRinging", ______typeParameters52);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.SetParallelRingingReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SoldeTor.UtilityRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SoldeTorUtilityAPIIUsersRestService2
            : global::SoldeTor.Utility.API.IUsersRestService2
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            public SoldeTorUtilityAPIIUsersRestService2(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SoldeTor.Utility.Server.ClientApiDtos.AuthenticateMobileClientRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetUserDataReply> AuthenticateMobileClient(global::SoldeTor.Utility.Server.ClientApiDtos.AuthenticateMobileClientRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AuthenticateMobileClient", ______typeParameters);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetUserDataReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            

            public async global::System.Threading.Tasks.Task<global::System.Guid> GetSessionGuid()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSessionGuid", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::System.Guid>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::SoldeTor.Utility.Server.ClientApiDtos.RefreshTokenRequest) };

            

            public async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.TokenData> RefreshToken(global::SoldeTor.Utility.Server.ClientApiDtos.RefreshTokenRequest model)
            {
                var ______arguments = new object[] { model };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("RefreshToken", ______typeParameters0);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.TokenData>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::SoldeTor.Utility.Server.ClientApiDtos.AuthenticateMobileClientRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetUserDataReply> global::SoldeTor.Utility.API.IUsersRestService2.AuthenticateMobileClient(global::SoldeTor.Utility.Server.ClientApiDtos.AuthenticateMobileClientRequest request)
            {
                var ______arguments = new object[] { request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AuthenticateMobileClient", ______typeParameters1);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.GetUserDataReply>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.Guid> global::SoldeTor.Utility.API.IUsersRestService2.GetSessionGuid()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSessionGuid", global::System.Array.Empty<global::System.Type>());
                return await (global::System.Threading.Tasks.Task<global::System.Guid>)______func(Client, ______arguments).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::SoldeTor.Utility.Server.ClientApiDtos.RefreshTokenRequest) };
            async global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.TokenData> global::SoldeTor.Utility.API.IUsersRestService2.RefreshToken(global::SoldeTor.Utility.Server.ClientApiDtos.RefreshTokenRequest model)
            {
                var ______arguments = new object[] { model };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("RefreshToken", ______typeParameters2);
                return await (global::System.Threading.Tasks.Task<global::SoldeTor.Utility.ClientApiDtos.TokenData>)______func(Client, ______arguments).ConfigureAwait(false);
            }

        }
    }
}
#pragma warning restore
