-- Objects of the batch area.
drop function if exists dbo.DisableAccountcreatedFromSSO();
drop function if exists dbo.GetAllPlatformImages();
drop function if exists dbo.BuildAllViewDynamicExtPropDestinationKind();

-- Accounts opened by single sign-on (SYS_ProjectMemberCreatedFromSSO) that were never used within 30 days
-- of their creation are disabled; returns the project members disabled.
create or replace function dbo.DisableAccountcreatedFromSSO() returns table(pm_id int) language sql as
$$ update ProjectMember pm set disabled = 1
   from Member m, ProjectMemberExtProp ep
   where m.member_id = pm.member_id and ep.pm_id = pm.pm_id and ep.ep_key = 'SYS_ProjectMemberCreatedFromSSO'
     and lower(coalesce(ep.ep_value, '')) in ('true', '1') and pm.disabled = 0
     and m.lastconn is null and pm.cdate < now() - interval '30 days'
   returning pm.pm_id $$;

-- Every image file name the platform still references (column "Image"): illustrations and thumbnails.
create or replace function dbo.GetAllPlatformImages() returns table("Image" varchar) language sql as
$$ select illustration from Idea where coalesce(illustration, '') <> ''
   union select illustration from Message where coalesce(illustration, '') <> ''
   union select illustration from Tag where coalesce(illustration, '') <> ''
   union select illustration from Badge where coalesce(illustration, '') <> ''
   union select illustration from Spoc where coalesce(illustration, '') <> ''
   union select illustration from SpocSection where coalesce(illustration, '') <> ''
   union select illustration from SpocBean where coalesce(illustration, '') <> ''
   union select illustration from SpocKnowledge where coalesce(illustration, '') <> ''
   union select thumbnail from StudioTemplate where coalesce(thumbnail, '') <> '' $$;

-- Rebuilds the view of the dynamical extended properties by destination kind; returns the number of kinds.
create or replace function dbo.BuildAllViewDynamicExtPropDestinationKind() returns table(kind_count int) language plpgsql as
$$ begin
   perform pg_advisory_xact_lock(hashtext('dbo.ViewDynamicExtPropDestinationKind'));
   execute 'create or replace view dbo.ViewDynamicExtPropDestinationKind as '
        || 'select d.project_id, d.kind, d.ep_key, d.label, d.type, d.ext_id from ExtPropDef d';
   return query select count(distinct d.kind)::int from ExtPropDef d;
end $$;

-- GETDATE() becomes now(), a timestamp with time zone: the same date cut for it.
create or replace function dbo.DatetimeToDate(d timestamptz, format text) returns timestamp language sql as
$$ select date_trunc('day', d::timestamp) $$;

-- The platform's own API consumer with the key of the .config (APIConsumerKey), which the batch's warm-up account
-- registers through; made here when the consumer does not exist yet (schema.sql adds it last otherwise).
insert into Consumer (consumer_id, consumer_key, app_name) select 1, 'business-consumer-key', 'business' where not exists (select 1 from Consumer);
