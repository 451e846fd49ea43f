/*
 * Registers AutoMapper maps in both directions between the stored ManoMano settings and the admin
 * settings model; Order 0 sets where this profile falls among the ordered mapper profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.ManoManoConnector.Models;
using System;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Mapper
{
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public AdminMapperConfiguration()
        {
            // These model-only members keep their defaults after mapping from settings and need no
            // matching settings property: store URL, registration flag, store scope, custom
            // properties and four override flags.
            CreateMap<ManoManoSettings, ManoManoSettingsModel>()
                .ForMember(model => model.StoreUrl, mo => mo.Ignore())
                .ForMember(model => model.IsRegisted, mo => mo.Ignore())
                .ForMember(model => model.ActiveStoreScopeConfiguration, mo => mo.Ignore())
                .ForMember(model => model.CustomProperties, mo => mo.Ignore())
                .ForMember(model => model.Login_OverrideForStore, mo => mo.Ignore())
                .ForMember(model => model.Password_OverrideForStore, mo => mo.Ignore())
                .ForMember(model => model.Enabled_OverrideForStore, mo => mo.Ignore())
                .ForMember(model => model.UseSandbox_OverrideForStore, mo => mo.Ignore());

            // Version on the settings is left as it is when the model is copied back.
            CreateMap<ManoManoSettingsModel, ManoManoSettings>()
                .ForMember(entity => entity.Version, mo => mo.Ignore());
        }

        public int Order => 0;
    }
}
