-- Tables and columns used by the services of ideas, lists, members, organisations, messages, extended properties,
-- modalities, media, newsletters and experience points (src/Services). Loaded after db/schema.sql.

alter table Idea add column if not exists media_id int;
alter table Idea add column if not exists highlighted int not null default 0;
alter table Idea add column if not exists highlighted_from timestamp;
alter table Idea add column if not exists highlighted_to timestamp;
alter table Organisation add column if not exists sort_order int not null default 0;
alter table Organisation add column if not exists illustration varchar(500);
alter table IdeaModality add column if not exists version_id serial;
alter table IdeaModality add column if not exists generated_html text;
alter table IdeaModality add column if not exists template_id int;
alter table IdeaModality add column if not exists author_id int;
alter table IdeaModality add column if not exists cdate timestamp not null default now();

-- Translations of labels, descriptions and titles: kind is the object type (Idea, Organisation, ExtPropDef, ...).
create table if not exists ObjectLng (
    kind varchar(50) not null,
    object_id int not null,
    field varchar(20) not null,
    lng varchar(10) not null,
    value text,
    primary key (kind, object_id, field, lng)
);

create table if not exists IdeaCategory (idea_id int not null, tag_id int not null, primary key (idea_id, tag_id));
create table if not exists IdeaCompetencies (idea_id int not null, competencies_id int not null, primary key (idea_id, competencies_id));
create table if not exists IdeaList (idea_id int not null, list_id int not null, primary key (idea_id, list_id));
create table if not exists IdeaOrganisation (idea_id int not null, org_id int not null, primary key (idea_id, org_id));
create table if not exists IdeaLike (idea_id int not null, pm_id int not null, cdate timestamp not null default now(), primary key (idea_id, pm_id));
create table if not exists IdeaMark (idea_id int not null, pm_id int not null, cdate timestamp not null default now(), primary key (idea_id, pm_id));
create table if not exists IdeaNotify (idea_id int not null, pm_id int not null, cdate timestamp not null default now(), primary key (idea_id, pm_id));
create table if not exists IdeaVote (idea_id int not null, pm_id int not null, value int not null, cdate timestamp not null default now(), primary key (idea_id, pm_id));
create table if not exists IdeaView (idea_id int not null, pm_id int not null, cdate timestamp not null default now());
create table if not exists IdeaEvent (idea_id int not null, event_id int not null, status varchar(50), type varchar(50), primary key (idea_id, event_id));

create table if not exists IdeaComment (
    comment_id serial primary key,
    idea_id int not null,
    author_id int not null,
    content text,
    pinned boolean not null default false,
    cdate timestamp not null default now()
);

create table if not exists IdeaLinkedIdea (
    id serial primary key,
    main_idea_id int not null,
    linked_idea_id int not null default 0,
    position int not null default 0,
    project_id int,
    section_idea_id int not null default 0,
    section_position int not null default 0
);

create table if not exists ListManager (list_id int not null, pm_id int not null, primary key (list_id, pm_id));
create table if not exists MemberAdditionalEmail (member_id int not null, email varchar(255) not null, primary key (member_id, email));

-- Messages: articles, sessions (events) and other dated messages.
create table if not exists Message (
    message_id serial primary key,
    project_id int not null,
    parent_id int,
    author_id int,
    title varchar(500),
    content text,
    ext_id varchar(255),
    status varchar(50),
    event_type varchar(50),
    start_date timestamp,
    end_date timestamp,
    capacity int,
    is_highlighted int not null default 0,
    highlighted_from timestamp,
    highlighted_to timestamp,
    cdate timestamp not null default now()
);

create table if not exists MessageExtProp (message_id int not null, ep_key varchar(255) not null, ep_value text, primary key (message_id, ep_key));
create table if not exists MessageList (message_id int not null, list_id int not null, primary key (message_id, list_id));
create table if not exists MessageOrganisation (message_id int not null, org_id int not null, primary key (message_id, org_id));
create table if not exists MessageTag (message_id int not null, tag_id int not null, primary key (message_id, tag_id));
create table if not exists MessageCategory (message_id int not null, tag_id int not null, primary key (message_id, tag_id));
create table if not exists MessagePlace (message_id int not null, place_id int not null, primary key (message_id, place_id));
create table if not exists Place (place_id serial primary key, project_id int, name varchar(255));

create table if not exists MessageComment (
    comment_id serial primary key,
    message_id int not null,
    author_id int not null,
    content text,
    parent_id int,
    pinned boolean not null default false,
    cdate timestamp not null default now()
);

create table if not exists EventRegistration (
    registration_id serial primary key,
    message_id int not null,
    pm_id int not null,
    status varchar(50),
    is_absent boolean not null default false,
    attendance_comment text,
    cdate timestamp not null default now()
);

create table if not exists ExtPropDef (
    extpropdef_id serial primary key,
    project_id int not null,
    ep_key varchar(255) not null,
    label varchar(255),
    type varchar(50),
    kind int not null default 0,
    is_idea_public boolean not null default false,
    forced_in_learn boolean not null default false,
    ext_id varchar(255),
    family_id int,
    sort_order int not null default 0,
    cdate timestamp not null default now()
);

create table if not exists ExtPropDefValue (extpropdefvalue_id serial primary key, extpropdef_id int not null, value varchar(500));

create table if not exists ExtPropDefFamily (
    family_id serial primary key,
    project_id int not null,
    ext_id varchar(255),
    title varchar(255),
    description text,
    sort_order int not null default 0
);

create table if not exists ExperiencePoint (
    experience_point_id serial primary key,
    verb varchar(100),
    object_type varchar(100),
    label varchar(255),
    description text,
    points int not null default 0,
    tag_id int,
    consumer_id int,
    ext_id varchar(255)
);

create table if not exists MemberBadge (
    member_badge_id serial primary key,
    member_id int not null,
    badge_id int not null,
    badge_scale_id int,
    cdate timestamp not null default now()
);

create table if not exists NewsLetter (
    newsletter_id serial primary key,
    action_id int,
    project_id int not null,
    ext_id varchar(255),
    periodicity varchar(50),
    period_date timestamp,
    is_active boolean not null default true,
    end_date timestamp
);

create table if not exists NewsLetterCompo (
    nlcompo_id serial primary key,
    newsletter_id int not null,
    quantity int not null default 0,
    type varchar(50),
    tag_id int
);

create table if not exists Modality (
    modality_id serial primary key,
    name varchar(255),
    view varchar(255),
    kind int not null default 0,
    enabled boolean not null default true,
    ext_id varchar(255)
);

create table if not exists Media (
    media_id serial primary key,
    name varchar(255),
    kind int not null,
    pm_id int,
    path varchar(1000),
    relational_id int,
    cdate timestamp not null default now()
);

create table if not exists IframePackage (
    id serial primary key,
    name varchar(255),
    path_directory varchar(1000),
    author_id int,
    deleted boolean not null default false,
    cdate timestamp not null default now()
);
