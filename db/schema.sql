-- The database of the business layer, in its plainest working form (PostgreSQL).
-- Names follow the given SQL; SQL Server bit columns that the given SQL sets or compares with 0/1 are integers.
-- Loaded by .ci/run: psql -v ON_ERROR_STOP=1 -d business -f db/schema.sql
set client_min_messages = warning;
create schema if not exists dbo;

create table if not exists Project (
    project_id serial primary key,
    title varchar(255),
    kind int not null default 0,
    domain varchar(255),
    url varchar(255),
    lucene_index_path varchar(500),
    parent_project_id int,
    culture varchar(10),
    cdate timestamp not null default now()
);

create table if not exists Member (
    member_id serial primary key,
    email varchar(255) not null,
    fname varchar(255),
    lname varchar(255),
    password varchar(255),
    culture varchar(10),
    country varchar(10),
    gender int,
    lastconn timestamp,
    cdate timestamp not null default now()
);

create table if not exists ProjectMember (
    pm_id serial primary key,
    project_id int not null references Project(project_id),
    member_id int not null references Member(member_id),
    role int not null default 0,
    disabled int not null default 0,
    ishidden int not null default 0,
    isowner int not null default 0,
    culture varchar(10),
    cdate timestamp not null default now()
);

create table if not exists ProjectMemberExtProp (
    pm_id int not null references ProjectMember(pm_id),
    ep_key varchar(255) not null,
    ep_value text,
    primary key (pm_id, ep_key)
);

create table if not exists Idea (
    idea_id serial primary key,
    project_id int not null references Project(project_id),
    parent_idea_id int,
    author_id int,
    title varchar(500),
    content text,
    code varchar(255),
    ext_id varchar(255),
    ext_link varchar(1000),
    status varchar(50),
    published int not null default 0,
    illustration varchar(500),
    language varchar(10),
    view_count int not null default 0,
    cdate timestamp not null default now()
);

create table if not exists IdeaExtProp (
    idea_id int not null references Idea(idea_id),
    ep_key varchar(255) not null,
    ep_value text,
    primary key (idea_id, ep_key)
);

create table if not exists IdeaModality (
    idea_id int not null references Idea(idea_id),
    modality_id int,
    rawdata text not null default ''
);

create table if not exists IdeaAsgn (
    ideaasgn_id serial primary key,
    idea_id int not null references Idea(idea_id),
    pm_id int not null references ProjectMember(pm_id),
    event_id int,
    status varchar(50),
    status_date timestamp,
    score float,
    score_date timestamp,
    elapsedtime int,
    target_date timestamp,
    cdate timestamp not null default now()
);

create table if not exists Tag (
    tag_id serial primary key,
    project_id int not null references Project(project_id),
    parent_tag_id int,
    label varchar(255),
    type int not null default 0,
    ext_id varchar(255),
    undeletable int not null default 0,
    cdate timestamp not null default now()
);

create table if not exists IdeaTag (
    idea_id int not null references Idea(idea_id),
    tag_id int not null references Tag(tag_id),
    primary key (idea_id, tag_id)
);

create table if not exists List (
    list_id serial primary key,
    project_id int not null references Project(project_id),
    author_id int,
    title varchar(255),
    description text,
    ext_id varchar(255),
    is_dynamic int not null default 0,
    is_system int not null default 0,
    sql_request text,
    cdate timestamp not null default now()
);

create table if not exists PMList (
    list_id int not null references List(list_id),
    pm_id int not null references ProjectMember(pm_id),
    cdate timestamp not null default now(),
    primary key (list_id, pm_id)
);

create table if not exists Organisation (
    org_id serial primary key,
    project_id int not null references Project(project_id),
    parent_org int,
    label varchar(255),
    ext_id varchar(255),
    disabled int not null default 0,
    listid int,
    cdate timestamp not null default now()
);

create table if not exists OrganisationExtProp (
    org_id int not null references Organisation(org_id),
    ep_key varchar(255) not null,
    ep_value text,
    primary key (org_id, ep_key)
);

create table if not exists PMemberOrganisation (
    pm_id int not null references ProjectMember(pm_id),
    org_id int not null references Organisation(org_id),
    role int not null default 0,
    cdate timestamp not null default now(),
    primary key (pm_id, org_id)
);

create table if not exists Recommendation (
    recommendation_id serial primary key,
    object_id int not null,
    object_type varchar(50) not null,
    pmemberidfrom int,
    pmemberidto int,
    cdate timestamp not null default now()
);

create table if not exists FEATURE (
    id serial primary key,
    projectid int not null,
    code varchar(255) not null,
    label varchar(255),
    description text,
    enabled boolean not null default false
);

create table if not exists ELMAH_Error (
    errorid uuid primary key,
    application varchar(60),
    host varchar(50),
    type varchar(100),
    source varchar(60),
    message varchar(500),
    "user" varchar(50),
    statuscode int,
    timeutc timestamp not null,
    sequence serial,
    allxml text
);

-- Functions the given SQL calls.
create or replace function dbo.IntListToTable(list text) returns table(nval int) language sql as
$$ select v::int from unnest(string_to_array(nullif(list, ''), ',')) v $$;

create or replace function dbo.GetOrgChildren(root int) returns table(org_id int) language sql as
$$ with recursive t as (select o.org_id from Organisation o where o.org_id = root
   union select o.org_id from Organisation o join t on o.parent_org = t.org_id) select t.org_id from t $$;

create or replace function dbo.CapFName(name text) returns text language sql as
$$ select initcap(name) $$;

create or replace function dbo.DatetimeToDate(d timestamp, format text) returns timestamp language sql as
$$ select date_trunc('day', d) $$;

-- The parts of the schema that belong to each area.
\ir schema/servicesB.sql
\ir schema/servicesA.sql
\ir schema/servicesC.sql
\ir schema/socle.sql
\ir schema/kernelclasses.sql

\ir schema/platform.sql
\ir schema/resources.sql
\ir schema/sessions.sql
\ir schema/community.sql
\ir schema/evaluations.sql
\ir schema/thirdparty.sql
\ir schema/batch.sql

-- The platform's own API consumer (CfgVar.ConsumerId, CfgVar.API_APPNAME): members register through it.
insert into Consumer (consumer_id, consumer_key, app_name) select 1, md5(random()::text), 'business' where not exists (select 1 from Consumer);
do $$ begin perform setval(pg_get_serial_sequence('consumer', 'consumer_id'), greatest(1, (select max(consumer_id) from Consumer))); end $$;
