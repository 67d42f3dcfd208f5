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

-- ====================================================================================================
-- Resources, lists, members, organisations, messages, newsletters, media (data services)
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
    cdate timestamp not null default now(),
    unique (member_id, badge_id, badge_scale_id)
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
    code varchar(255),
    path_directory varchar(1000),
    author_id int,
    deleted boolean not null default false,
    cdate timestamp not null default now()
);

-- ====================================================================================================
-- API keys, consumers, badges, competencies, contact forms, reports, e-mails, animation plans, evaluations, documents (data services)
-- Tables and columns used by the services of access keys, consumers, badges, categories, comments, competencies,
-- contact forms, custom reports, documents, e-mail templates, animation plans, evaluations and events (src/Services).
-- Loaded after db/schema.sql; the shared tables (Message, EventRegistration, Document...) are created here too when
-- missing, with the same columns as their other definitions, so the load order does not matter.

create table if not exists APIAuth (
    auth_key varchar(64) primary key,
    member_id int not null,
    project_id int,
    consumer_id int,
    app_name varchar(255),
    valid int not null default 1,
    cdate timestamp not null default now()
);

create table if not exists BlackList (id serial primary key, ip varchar(64) not null, cdate timestamp not null default now());

create table if not exists Consumer (
    consumer_id serial primary key,
    consumer_key varchar(255),
    consumer_secret varchar(255),
    app_name varchar(255),
    domain_name varchar(255),
    cdate timestamp not null default now()
);

create table if not exists ApiConsumerMember (
    consumer_id int not null,
    member_id int not null,
    ext_id varchar(255),
    primary key (consumer_id, member_id)
);

create table if not exists Badge (
    badge_id serial primary key,
    label varchar(255),
    description text,
    verb varchar(100),
    object_type varchar(100),
    tag_id int,
    ext_id varchar(255),
    consumer_id int,
    illustration varchar(500),
    cdate timestamp not null default now()
);

create table if not exists BadgeScale (
    badge_scale_id serial primary key,
    badge_id int not null,
    scale_value_min int not null default 0,
    scale_value_max int not null default 0,
    css_class varchar(50),
    scale_label varchar(100)
);

create table if not exists Competencies (
    competencies_id serial primary key,
    project_id int not null,
    parent_id int,
    label varchar(255),
    descriptif text,
    ext_id varchar(255),
    type int not null default 0,
    disabled int not null default 0,
    author_id int,
    cdate timestamp not null default now()
);

create table if not exists CompetenciesTranslation (
    competencies_id int not null,
    lng varchar(10) not null,
    label varchar(255),
    description text,
    primary key (competencies_id, lng)
);

create table if not exists ContactForm (
    id serial primary key,
    project_id int,
    gender varchar(50),
    first_name varchar(255),
    last_name varchar(255),
    company varchar(255),
    function varchar(255),
    email varchar(255),
    phone varchar(50),
    collaborators_number varchar(50),
    subscruption boolean,
    commercial_infos boolean not null default false,
    message text,
    urgent_need boolean not null default false,
    type int not null default 0,
    cdate timestamp not null default now()
);

create table if not exists ContactFormExtProp (contact_form_id int not null, ep_key varchar(255) not null, ep_value text, primary key (contact_form_id, ep_key));

create table if not exists CustomReports (
    id serial primary key,
    project_id int not null,
    title varchar(255),
    file_name varchar(500),
    description text,
    ext_id varchar(255)
);

create table if not exists Email (
    id serial primary key,
    project_id int not null,
    title varchar(255),
    subject varchar(500),
    body text,
    ext_id varchar(255),
    informations text,
    context text,
    visible int not null default 1
);

-- Animation plans: plans, their e-mail actions, recipients, translations, templates and the queue of mails.
create table if not exists EMP_Template (
    template_id serial primary key,
    project_id int not null,
    author_id int,
    label varchar(255),
    description text,
    subject varchar(500),
    body text,
    ext_id varchar(255)
);

create table if not exists EMP_TemplateTranslation (template_id int not null, lng varchar(10) not null, subject varchar(500), body text, primary key (template_id, lng));

create table if not exists EMP_Plannification (
    plannification_id serial primary key,
    object_id int not null,
    object_type varchar(50) not null,
    label varchar(255),
    description text,
    author_id int,
    project_id int not null,
    is_system int not null default 0,
    ext_id varchar(255),
    cdate timestamp not null default now()
);

create table if not exists EMP_Action (
    action_id serial primary key,
    plannification_id int not null,
    template_id int,
    parent_id int,
    cond_delta int not null default 0,
    cond_ref timestamp,
    var_ref varchar(100),
    destination_id varchar(1000),
    destination_kind int not null default 0,
    destination_status int not null default 0,
    label varchar(255),
    description text,
    subject varchar(500),
    body text,
    author_id int,
    project_id int not null,
    ext_id varchar(255),
    is_active int not null default 0,
    update_date timestamp,
    cdate timestamp not null default now()
);

create table if not exists EMP_ActionDestination (action_id int not null, list_id int not null, primary key (action_id, list_id));
create table if not exists EMP_ActionDestinationExtra (action_id int not null, pm_id int not null, primary key (action_id, pm_id));
create table if not exists EMP_ActionSubject (action_id int not null, lng varchar(10) not null, subject varchar(500), primary key (action_id, lng));
create table if not exists EMP_ActionBody (action_id int not null, lng varchar(10) not null, body text, primary key (action_id, lng));

create table if not exists EMP_LogMail (
    id serial primary key,
    action_id int not null,
    plannification_id int,
    subject varchar(500),
    body text,
    usermail varchar(255),
    project_id int,
    session_id int,
    state int not null default 0,
    send_date timestamp,
    cdate timestamp not null default now()
);

-- Evaluations and the answers to them.
create table if not exists EvaluationFamily (id serial primary key, ext_id varchar(255), title varchar(255), description text, sort_order int not null default 0);
create table if not exists Evaluation (id serial primary key, ext_id varchar(255), title varchar(255), description text, family_id int);

create table if not exists EvaluationInResource (
    id serial primary key,
    evaluation_id int not null,
    idea_id int,
    message_id int,
    project_member_id int,
    delay_day int
);

create table if not exists EvaluationEmails (
    evaluation_in_resource_id int not null,
    project_member_id int not null,
    cdate timestamp not null default now(),
    udate timestamp,
    primary key (evaluation_in_resource_id, project_member_id)
);

create table if not exists EvaluationProjectMemberResponse (
    id serial primary key,
    evaluation_in_resource_id int not null,
    project_member_id int not null,
    response_date timestamp not null default now(),
    duration_in_second int not null default 0
);

create table if not exists EvaluationQuestionResponse (
    id serial primary key,
    evaluation_project_member_response_id int not null,
    question_id int not null,
    text_answer text,
    selected_scal int
);

create table if not exists EvaluationMatrixResponse (id serial primary key, evaluation_question_response_id int not null, matrix_row_id int not null, matrix_column_id int not null);
create table if not exists EvaluationMultipleChoiceResponse (id serial primary key, evaluation_question_response_id int not null, choice_id int not null);

-- Comments: likes on resource comments.
create table if not exists CommentLike (comment_id int not null, pm_id int not null, cdate timestamp not null default now(), primary key (comment_id, pm_id));

-- Messages (articles 'A', events 'E'...), shared with the message services.

alter table Message add column if not exists type varchar(10);
alter table Message add column if not exists allow_comments int not null default 0;
alter table Message add column if not exists destination_type varchar(10);
alter table Message add column if not exists destination_id int;
alter table Message add column if not exists location varchar(500);
alter table Message add column if not exists illustration varchar(500);

-- Events: registrations (shared with the member services) and instructors.

alter table EventRegistration add column if not exists section_id int;
alter table EventRegistration add column if not exists assigner_id int;
alter table EventRegistration add column if not exists promotion_type varchar(10);
alter table EventRegistration add column if not exists attendance_sent boolean;
alter table EventRegistration add column if not exists convention_sent boolean;
alter table EventRegistration add column if not exists convocation_sent boolean;
alter table EventRegistration add column if not exists request_cancellation_caller_id int;
alter table EventRegistration add column if not exists request_cancellation_comment text;
alter table EventRegistration add column if not exists request_cancellation_status varchar(50);
alter table EventRegistration add column if not exists validate_cancellation_comment text;
alter table EventRegistration add column if not exists udate timestamp;

create table if not exists EventInstructor (event_id int not null, pm_id int not null, section_id int not null default 0, primary key (event_id, pm_id, section_id));

-- Documents (shared with kernel.Document): the stored files, their owners (DocumentAssign) and links to objects.
create table if not exists Document (
    document_id serial primary key,
    project_id int,
    sender_id int,
    original_file_name varchar(500),
    file_size bigint not null default 0,
    storage_file_name varchar(500),
    is_video int not null default 0,
    video_service varchar(100),
    is_private int not null default 0,
    kind int not null default 0,
    object_id int,
    cdate timestamp not null default now()
);

create table if not exists DocumentAssign (document_id int not null, pm_id int not null, code varchar(500), primary key (document_id, pm_id));
create table if not exists DocumentLink (document_id int not null, object_type varchar(50) not null, object_id int not null, primary key (document_id, object_type, object_id));

-- ====================================================================================================
-- Projects, members, tags, places, quizzes, learning paths, signatures, templates, thematic pages, trace log (data services)
-- Tables of the services of part C (project members, tags, places, questions, spocs, signatures, thematics, trace log...).
-- Loaded after db/schema.sql. Shared tables that other parts also create (Place, MessagePlace, Message...) are created
-- here only when missing, with the same columns, so the load order does not matter.

-- Columns the services of this part read on core tables.
alter table Idea add column if not exists highlighted int not null default 0;
alter table Tag add column if not exists illustration varchar(500);
alter table Tag add column if not exists color varchar(50);
alter table Tag add column if not exists display_on_home_page int not null default 0;
alter table Tag add column if not exists community_id int;
alter table Recommendation add column if not exists content text;
alter table Recommendation add column if not exists is_read boolean not null default false;

-- Project members: permissions by role and by member, notifications, managers, competencies.
create table if not exists RolePermission (
    project_id int not null,
    role varchar(10) not null,
    object varchar(10) not null,
    action varchar(10) not null,
    primary key (project_id, role, object, action)
);

create table if not exists PMPermission (
    pm_id int not null,
    project_id int not null,
    object varchar(10) not null,
    action varchar(10) not null,
    allowed int not null default 1,
    primary key (pm_id, project_id, object, action)
);

create table if not exists Notification (
    notification_id serial primary key,
    pm_id int not null,
    object_id int not null,
    kind varchar(50) not null,
    cdate timestamp not null default now()
);

create table if not exists PMemberManager (
    manager_id int not null,
    pm_id int not null,
    source varchar(100) not null default '',
    cdate timestamp not null default now(),
    primary key (manager_id, pm_id)
);

create table if not exists PMCompetencies (
    pm_id int not null,
    competencies_id int not null,
    assigner_id int,
    cdate timestamp not null default now(),
    primary key (pm_id, competencies_id)
);

create table if not exists MemberExperiencePoint (
    member_id int not null,
    project_id int not null,
    consumer_id int not null default 1,
    experience_point_id int not null,
    object_id int,
    cdate timestamp not null default now(),
    unique (member_id, project_id, experience_point_id, object_id)
);

create table if not exists TraceLog (
    tracelog_id serial primary key,
    member_id int,
    pm_id int,
    consumer_id int,
    project_id int,
    verb varchar(50) not null,
    object varchar(50) not null,
    object_id int,
    json text,
    extra text,
    cdate timestamp not null default now()
);
create index if not exists tracelog_object on TraceLog (project_id, verb, object, object_id);

-- Places of sessions.
alter table Place add column if not exists address varchar(1000);
alter table Place add column if not exists capacity int not null default 0;
alter table Place add column if not exists type int not null default 0;
alter table Place add column if not exists ext_id varchar(255);

-- Evaluation questions and their typed parts (keyed by question id).
create table if not exists EvaluationQuestion (
    question_id serial primary key,
    evaluation_id int not null,
    title varchar(1000),
    description text,
    is_required boolean not null default false,
    sort_order int not null default 0,
    type int not null default 0
);
create table if not exists QuestionOpinionScale (
    question_id int primary key,
    from_value int not null default 0,
    last_value int not null default 10,
    low_scale_label varchar(255),
    medium_scale_label varchar(255),
    height_scale_label varchar(255)
);
create table if not exists QuestionMultipleChoice (question_id int primary key, is_multiple_selection boolean not null default false, is_randomize boolean not null default false);
create table if not exists QuestionChoice (choice_id serial primary key, question_id int not null, title varchar(1000), sort_order int not null default 0);
create table if not exists QuestionMatrix (question_id int primary key, is_multiple_selection boolean not null default true);
create table if not exists QuestionMatrixRow (row_id serial primary key, question_id int not null, title varchar(1000), sort_order int not null default 0);
create table if not exists QuestionMatrixColumn (column_id serial primary key, question_id int not null, title varchar(1000), sort_order int not null default 0);

-- Resources: referents, SCORM lessons, thematics.
create table if not exists ResourceReferents (idea_id int not null, pm_id int not null, primary key (idea_id, pm_id));

create table if not exists ScormLesson (
    lesson_id serial primary key,
    idea_id int not null,
    title varchar(500),
    launch_url varchar(1000),
    version varchar(50),
    mastery_score float
);

create table if not exists Thematic (
    thematic_id serial primary key,
    theme_id int not null default 0,
    template int not null default 0,
    color varchar(50),
    community varchar(500),
    community_name varchar(255),
    enable_news boolean not null default false,
    path_video varchar(1000),
    publish boolean not null default false,
    publish_start_date timestamp,
    publish_end_date timestamp
);
create table if not exists ThematicResource (thematic_id int not null, idea_id int not null, primary key (thematic_id, idea_id));

create table if not exists StudioTemplate (
    template_id serial primary key,
    name varchar(255),
    enabled int not null default 1,
    position int not null default 0,
    view varchar(255),
    kind int not null default 0,
    thumbnail varchar(500),
    ext_id varchar(255)
);

create table if not exists SimplePage (
    simple_page_id serial primary key,
    project_id int not null,
    code varchar(255),
    title varchar(500),
    description text,
    layout text,
    connected_mode boolean not null default false,
    guest_mode boolean not null default false
);
create table if not exists SimplePageExtProp (simple_page_id int not null, ep_key varchar(255) not null, ep_value text, primary key (simple_page_id, ep_key));

-- Homework responses and their corrections.
create table if not exists SummaryHomeworkResponse (
    id serial primary key,
    pm_id int not null,
    resource_id int not null,
    response_text text,
    status varchar(50),
    submit_date_time timestamp
);
create table if not exists SummaryHomeworkResponseCorrection (
    id serial primary key,
    response_id int not null,
    corrector_id int not null,
    correction_text text,
    score int,
    status varchar(50),
    correction_date_time timestamp
);

-- Signature requests and signatures.
create table if not exists Signature (
    signature_id serial primary key,
    pm_id int,
    session_id int,
    section_id int,
    document_id int,
    document_type int,
    day_part varchar(20),
    token text not null,
    signature_type int not null default 0,
    creator_type int not null default 0,
    creator_id int not null default 0,
    comment text,
    signatory_fname varchar(255),
    signatory_lname varchar(255),
    callback varchar(1000),
    valid_from timestamp not null default now(),
    is_signed boolean not null default false,
    is_disabled boolean not null default false,
    signature text,
    signature_date timestamp,
    signature_time_stamp text,
    user_ip_address varchar(64),
    cdate timestamp not null default now()
);
create index if not exists signature_token on Signature (token);

-- Spocs (learning paths): sections, beans, knowledges, quizzes, sessions and progress.
create table if not exists Spoc (
    idea_id int primary key,
    designer_list_id int,
    info_goal text,
    info_student text,
    illustration varchar(500)
);
create table if not exists SpocSection (
    section_id serial primary key,
    spoc_id int not null,
    title varchar(500),
    description text,
    position int not null default 0,
    author_id int,
    illustration varchar(500),
    cdate timestamp not null default now(),
    creation_age varchar(100),
    mdate timestamp not null default now(),
    last_modification_age varchar(100)
);
create table if not exists SpocBean (
    bean_id serial primary key,
    section_id int not null,
    author_id int,
    title varchar(500),
    introduction text,
    illustration varchar(500),
    custom_parameter text,
    position int not null default 0,
    duration int not null default 0,
    quiz_id int,
    idea_id int,
    display_community_link boolean not null default false,
    is_synchronous boolean not null default false,
    is_mission boolean not null default false,
    validation_next varchar(255),
    created_from_idea boolean not null default false,
    cdate timestamp not null default now(),
    creation_age varchar(100),
    mdate timestamp not null default now(),
    last_modification_age varchar(100)
);
create table if not exists SpocKnowledge (
    knowledge_id serial primary key,
    section_id int not null,
    author_id int,
    title varchar(500),
    illustration varchar(500),
    cdate timestamp not null default now(),
    creation_age varchar(100),
    mdate timestamp not null default now(),
    last_modification_age varchar(100)
);
create table if not exists SpocQuiz (
    quiz_id serial primary key,
    project_id int not null,
    author_id int,
    spoc_id int,
    title varchar(500),
    description text,
    results text,
    min_completion_score int not null default 0,
    number_of_questions int not null default 0,
    completion_response_messaging boolean not null default false,
    disable_ranking boolean not null default false,
    disable_score boolean not null default false,
    display_question_count boolean not null default false,
    display_question_number boolean not null default false,
    per_question_response_answers boolean not null default false,
    per_question_response_messaging boolean not null default false,
    prevent_unanswered boolean not null default false,
    random_sort_answers boolean not null default false,
    random_sort_questions boolean not null default false,
    cdate timestamp not null default now()
);
create table if not exists QuizQuestion (
    question_id serial primary key,
    quiz_id int,
    author_id int,
    label text,
    correct_message text,
    incorrect_message text,
    force_check_box boolean not null default false,
    select_any boolean not null default false,
    cdate timestamp not null default now()
);
create table if not exists QuizQuestionLink (quiz_id int not null, question_id int not null, position int not null default 0, primary key (quiz_id, question_id));
create table if not exists QuizAnswer (
    answer_id serial primary key,
    quiz_id int,
    question_id int,
    label text,
    correct boolean not null default false,
    cdate timestamp not null default now()
);
create table if not exists SpocSession (
    session_id int primary key,
    spoc_id int,
    instructor_list_id int,
    is_free boolean not null default false
);
create table if not exists SpocSectionAvailability (
    section_id int not null,
    session_id int not null,
    date_from timestamp,
    date_to timestamp,
    primary key (section_id, session_id)
);
create table if not exists SpocBeanStatus (
    pm_id int not null,
    bean_id int not null,
    session_id int not null default 0,
    status varchar(50),
    score float,
    mdate timestamp not null default now(),
    primary key (pm_id, bean_id, session_id)
);

-- ====================================================================================================
-- Application settings, destinations, resource trainings (Socle services)
-- Tables and columns used only by the Socle services (src/Socle/DistributedService). Loaded after db/schema.sql.

create table if not exists AppConfiguration (
    id serial primary key,
    project_id int not null,
    code varchar(255) not null,
    label varchar(255),
    value text
);

-- Resources assigned to a destination (PMList list); an organisation's destination is Organisation.listid.
create table if not exists DestinationResource (
    list_id int not null,
    idea_id int not null,
    assigner_id int,
    mandatory boolean not null default false,
    cdate timestamp not null default now(),
    primary key (list_id, idea_id)
);

alter table IdeaAsgn add column if not exists assigner_id int;
alter table IdeaAsgn add column if not exists assigner_kind int;
alter table IdeaAsgn add column if not exists mandatory boolean not null default false;
alter table IdeaAsgn add column if not exists excluded boolean not null default false;
alter table IdeaAsgn add column if not exists source_assign_id int;

alter table Organisation add column if not exists description text;
alter table Organisation add column if not exists address varchar(500);
alter table Organisation add column if not exists illustration varchar(500);
alter table Organisation add column if not exists author_id int;

-- ====================================================================================================
-- Surveys, consumer log, message reminders (kernel classes)
-- Tables and columns used only by the kernel classes (src/kernel, src/spoc, src/DataProviders, src/Dal), PostgreSQL.
create table if not exists Survey (
    survey_id serial primary key,
    project_id int not null,
    object_type varchar(50),
    object_id int,
    cdate timestamp not null default now()
);

create table if not exists SurveyChoice (
    choice_id serial primary key,
    survey_id int not null,
    label varchar(1000) not null
);

create table if not exists ConsumerLog (
    log_id serial primary key,
    consumer_id int,
    member_id int,
    action varchar(100) not null,
    object_id int,
    cdate timestamp not null default now()
);

alter table Idea add column if not exists parent_project_id int;

alter table Message add column if not exists reminder_on int not null default 0;
alter table Message add column if not exists reminder_unit varchar(20);
alter table Message add column if not exists reminder_value int;

alter table EventRegistration add column if not exists mandatory boolean;

-- ====================================================================================================
-- Platform and accounts
-- Objects of the platform area.

-- Project settings saved from the back office (BusinessProject.Save).
alter table Project add column if not exists has_agreement boolean not null default false;
alter table Project add column if not exists has_guest_access boolean not null default false;

-- ====================================================================================================
-- Resources catalogue
-- Objects of the resources area.

-- Categories (themes, Tag type 1) of the learn project whose external id is also a category's of the share project.
create or replace function dbo.GetMatchingCategory(learnprojectid int, shareprojectid int)
returns table (ext_id varchar) language sql as $$
    select distinct l.ext_id from Tag l join Tag s on s.ext_id = l.ext_id and s.project_id = shareprojectid and s.type = 1
    where l.project_id = learnprojectid and l.type = 1 and l.ext_id is not null
$$;

-- Keywords (Tag type 0) whose label is used in both projects.
create or replace function dbo.GetMatchingKeywords(learnprojectid int, shareprojectid int)
returns table (label varchar) language sql as $$
    select distinct l.label from Tag l join Tag s on lower(s.label) = lower(l.label) and s.project_id = shareprojectid and s.type = 0
    where l.project_id = learnprojectid and l.type = 0
$$;

-- The project's published resources carrying the tag or category of that external id, most viewed over the last month first.
create or replace function dbo.GetTopViewLastMonthByTagExternalId(projectid int, projectmemberid int, externalid varchar, rowcount int)
returns table (idea_id int, views int) language sql as $$
    select i.idea_id, (select count(*) from IdeaView v where v.idea_id = i.idea_id and v.cdate >= now() - interval '1 month')::int as views
    from Idea i
    where i.project_id = projectid and i.published <> 0
      and exists (select 1 from Tag t where t.ext_id = externalid and t.project_id = projectid
                  and (exists (select 1 from IdeaTag x where x.idea_id = i.idea_id and x.tag_id = t.tag_id)
                       or exists (select 1 from IdeaCategory c where c.idea_id = i.idea_id and c.tag_id = t.tag_id)))
    order by views desc, i.idea_id desc
    limit rowcount
$$;

-- Clears what members and editors left on a resource (votes, likes, marks, views, comments, tags, categories, destinations)
-- before it is filled again from the hub.
create or replace function dbo.EraseResourceData(resourceid int)
returns void language sql as $$
    delete from IdeaVote where idea_id = resourceid;
    delete from IdeaLike where idea_id = resourceid;
    delete from IdeaMark where idea_id = resourceid;
    delete from IdeaNotify where idea_id = resourceid;
    delete from IdeaView where idea_id = resourceid;
    delete from IdeaComment where idea_id = resourceid;
    delete from IdeaTag where idea_id = resourceid;
    delete from IdeaCategory where idea_id = resourceid;
    delete from IdeaList where idea_id = resourceid;
    update Idea set view_count = 0 where idea_id = resourceid;
$$;

-- The personal data of a member (RGPD export): one row per piece, with where it comes from.
create or replace function dbo.RGPDMember(memberid int)
returns table (source text, field text, value text) language sql as $$
    select 'Member', j.key, j.value from Member m, jsonb_each_text(to_jsonb(m) - 'password' - 'pwd') j where m.member_id = memberid
    union all
    select 'ProjectMember', p.title, pm.pm_id::text from ProjectMember pm join Project p on p.project_id = pm.project_id where pm.member_id = memberid
    union all
    select 'ProjectMemberExtProp', e.ep_key, e.ep_value from ProjectMember pm join ProjectMemberExtProp e on e.pm_id = pm.pm_id where pm.member_id = memberid
$$;

-- The project members' assignments to resources carrying one of the keywords (comma-separated labels, all when empty).
create or replace function dbo.GetDigitalAssignations(projectid int, projectmemberid int, taglist varchar, culture varchar,
    role varchar default null, roleprojectmemberid int default null)
returns table (idea_id int, project_member_id int, title varchar, status varchar) language sql as $$
    select a.idea_id, a.pm_id, i.title, a.status from IdeaAsgn a join Idea i on i.idea_id = a.idea_id
    where i.project_id = projectid and (projectmemberid = 0 or a.pm_id = projectmemberid)
      and (coalesce(taglist, '') = '' or exists (select 1 from IdeaTag x join Tag t on t.tag_id = x.tag_id
           where x.idea_id = i.idea_id and lower(t.label) = any (string_to_array(lower(taglist), ','))))
    order by i.title, a.pm_id
$$;

-- Studio media (modalities) as the back office edits them.
alter table Modality add column if not exists url varchar(1000);
alter table Modality add column if not exists thumbnail varchar(500);
alter table Modality add column if not exists position int not null default 0;
alter table Modality add column if not exists display_as_media boolean not null default false;

-- Extended property definitions as the back office edits them.
alter table ExtPropDef add column if not exists display_in_report boolean not null default false;
alter table ExtPropDef add column if not exists editable boolean not null default false;
alter table ExtPropDef add column if not exists mandatory boolean not null default false;
alter table ExtPropDef add column if not exists is_search_filter boolean not null default false;
alter table ExtPropDef add column if not exists is_search_filter_guest boolean not null default false;

-- Themes (Tag type 1) as the back office edits them.
alter table Tag add column if not exists description text;
alter table Tag add column if not exists sort_cat int not null default 0;
alter table Tag add column if not exists video varchar(1000);
alter table Tag add column if not exists video_type varchar(50);
alter table Tag add column if not exists community_enabled boolean not null default false;
alter table Tag add column if not exists resource_id int;

-- ====================================================================================================
-- Sessions and training
-- Objects of the sessions area.

-- 1 when the member is an instructor of the session (any section) or of its parent promotion, else 0.
create or replace function dbo.CheckMemberIsInstructor(sessionid int, projectmemberid int) returns int language sql as
$$ select case when exists (select 1 from EventInstructor i where i.pm_id = projectmemberid
       and (i.event_id = sessionid or i.event_id = (select m.parent_id from Message m where m.message_id = sessionid))) then 1 else 0 end $$;

-- The sessions linked to the resource that the member teaches.
create or replace function dbo.SessionsByInstrcutorAndResource(instructorid int, resourceid int) returns table(message_id int) language sql as
$$ select distinct m.message_id from Message m join IdeaEvent x on x.event_id = m.message_id
   join EventInstructor i on i.event_id = m.message_id
   where x.idea_id = resourceid and i.pm_id = instructorid order by m.message_id $$;

-- An event is visible to a member (as ServicesPMember's messages are) when it has no destination list, when the member
-- is in one of its lists, or when the member is its author or one of its instructors.
create or replace function dbo.SessionVisibleTo(messageid int, projectmemberid int) returns boolean language sql stable as
$$ select projectmemberid is null or exists (select 1 from Message m where m.message_id = messageid and (m.author_id = projectmemberid
       or not exists (select 1 from MessageList d where d.message_id = m.message_id)
       or exists (select 1 from MessageList d join PMList l on l.list_id = d.list_id where d.message_id = m.message_id and l.pm_id = projectmemberid)
       or exists (select 1 from EventInstructor i where i.event_id = m.message_id and i.pm_id = projectmemberid))) $$;

-- Back-office list of the sessions (events whose resource is not a learning path) of the project between the dates.
-- InstructorId keeps only the sessions the member teaches; CheckInstructorId only flags them (CurrentMemberIsInstructor).
-- (Rows are of a composite type: its startdate/enddate columns share their names with the parameters.)
drop function if exists dbo.BackofficeGetSessions;
drop type if exists dbo.BackofficeSessionRow;
create type dbo.BackofficeSessionRow as (message_id int, cdate timestamp, startdate timestamp, enddate timestamp, ext_id varchar, idea_id int, title varchar,
    event_capacity int, author_id int, event_type varchar, "AuthorName" text, "NumberRegistration" int, "NumberAllRegistration" int,
    "HideFromPlanning" text, "SessionColor" text, "SessionLocation" varchar, place_id int, "CurrentMemberIsInstructor" int,
    "PromotionId" int, "PromotionResourceId" int, "PromotionTitle" varchar, "Instructors" text, "SessionFormat" text, "SessionToolUsed" text);
create function dbo.BackofficeGetSessions(projectid int, startdate timestamp, enddate timestamp,
    projectmemberid int default null, instructorid int default null, checkinstructorid int default null)
returns setof dbo.BackofficeSessionRow language sql stable as
$$ select m.message_id, m.cdate, coalesce(m.start_date, m.cdate), coalesce(m.end_date, m.start_date, m.cdate), m.ext_id,
       coalesce(x.idea_id, 0), i.title, coalesce(m.capacity, 0), coalesce(m.author_id, 0), m.event_type,
       trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id and r.status = 'ACCEPTED'),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_HideFromPlanning'),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Color'),
       m.location,
       (select min(mp.place_id) from MessagePlace mp where mp.message_id = m.message_id),
       dbo.CheckMemberIsInstructor(m.message_id, coalesce(instructorid, checkinstructorid, 0)),
       p.message_id, px.idea_id, p.title,
       (select string_agg(trim(coalesce(im.fname, '') || ' ' || coalesce(im.lname, '')), ', ') from EventInstructor ei
           join ProjectMember ipm on ipm.pm_id = ei.pm_id join Member im on im.member_id = ipm.member_id where ei.event_id = m.message_id),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Format'),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_ToolUsed')
   from Message m
   left join IdeaEvent x on x.event_id = m.message_id left join Idea i on i.idea_id = x.idea_id
   left join ProjectMember apm on apm.pm_id = m.author_id left join Member am on am.member_id = apm.member_id
   left join Message p on p.message_id = m.parent_id left join IdeaEvent px on px.event_id = p.message_id
   where m.project_id = projectid and m.type = 'E'
     and not exists (select 1 from Spoc s where s.idea_id = x.idea_id and s.designer_list_id > 0)
     and coalesce(m.start_date, m.cdate) <= enddate and coalesce(m.end_date, m.start_date, m.cdate) >= startdate
     and dbo.SessionVisibleTo(m.message_id, projectmemberid)
     and (instructorid is null or dbo.CheckMemberIsInstructor(m.message_id, instructorid) = 1)
   order by 3, 1 $$;

-- Back-office list of the promotions (events whose resource is a learning path) of the project between the dates.
-- ExcludePromotionType leaves out the promotions of that SYS_PROMOTION_TYPE.
drop function if exists dbo.BackofficeGetPromotions;
drop type if exists dbo.BackofficePromotionRow;
create type dbo.BackofficePromotionRow as (message_id int, cdate timestamp, startdate timestamp, enddate timestamp, ext_id varchar, idea_id int, title varchar,
    event_capacity int, author_id int, event_type varchar, "AuthorName" text, "NumberRegistration" int, "NumberAllRegistration" int,
    "HideFromPlanning" text, "SessionColor" text, "CurrentMemberIsInstructor" int, "PromotionType" text);
create function dbo.BackofficeGetPromotions(projectid int, startdate timestamp, enddate timestamp,
    instructorid int default null, checkinstructorid int default null, excludepromotiontype varchar default null)
returns setof dbo.BackofficePromotionRow language sql stable as
$$ select m.message_id, m.cdate, coalesce(m.start_date, m.cdate), coalesce(m.end_date, m.start_date, m.cdate), m.ext_id,
       x.idea_id, i.title, coalesce(m.capacity, 0), coalesce(m.author_id, 0), m.event_type,
       trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id and r.status = 'ACCEPTED'),
       (select count(*)::int from EventRegistration r where r.message_id = m.message_id),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_HideFromPlanning'),
       (select e.ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_Color'),
       dbo.CheckMemberIsInstructor(m.message_id, coalesce(instructorid, checkinstructorid, 0)),
       pt.ep_value
   from Message m
   join IdeaEvent x on x.event_id = m.message_id join Idea i on i.idea_id = x.idea_id
   join Spoc s on s.idea_id = x.idea_id and s.designer_list_id > 0
   left join ProjectMember apm on apm.pm_id = m.author_id left join Member am on am.member_id = apm.member_id
   left join MessageExtProp pt on pt.message_id = m.message_id and pt.ep_key = 'SYS_PROMOTION_TYPE'
   where m.project_id = projectid and m.type = 'E'
     and coalesce(m.start_date, m.cdate) <= enddate and coalesce(m.end_date, m.start_date, m.cdate) >= startdate
     and (instructorid is null or dbo.CheckMemberIsInstructor(m.message_id, instructorid) = 1)
     and (excludepromotiontype is null or coalesce(pt.ep_value, '') <> excludepromotiontype)
   order by 3, 1 $$;

-- Assigned resources (BusinessAssignedResource).
-- Tables of the public schema that the given SQL names with dbo.
create or replace view dbo.IdeaTag as select idea_id, tag_id from public.IdeaTag;
create or replace view dbo.Tag as select tag_id, project_id, parent_tag_id, label, type from public.Tag;

-- Resources of the project a learner can't see: unpublished ones and those waiting in the waiting room.
create or replace function InvisibleResources(projectid int) returns table(idea_id int) language sql stable as
$$ select i.idea_id from Idea i where i.project_id = projectid and (i.published = 0 or exists (select 1 from IdeaList il
       join List l on l.list_id = il.list_id where il.idea_id = i.idea_id and l.ext_id = 'ETIPI_WaitingRoomResource')) $$;

-- The same, keeping the resources of the waiting room visible.
create or replace function InvisibleResourcesExceptWaitingRoom(projectid int) returns table(idea_id int) language sql stable as
$$ select i.idea_id from Idea i where i.project_id = projectid and i.published = 0 and not exists (select 1 from IdeaList il
       join List l on l.list_id = il.list_id where il.idea_id = i.idea_id and l.ext_id = 'ETIPI_WaitingRoomResource') $$;

-- Assignments of the resource that reach the member through an organisation (its destination list) holding the
-- member or one of the member's organisations below it, oldest first.
create or replace function dbo.pmGetAssignFromOrg(projectmemberid int, resourceid int)
returns table("CreationDate" timestamp, "AssignerId" int, "OrganisationId" int) language sql stable as
$$ select dr.cdate, dr.assigner_id, o.org_id from DestinationResource dr join Organisation o on o.listid = dr.list_id
   where dr.idea_id = resourceid and exists (select 1 from PMemberOrganisation po where po.pm_id = projectmemberid
       and po.org_id in (select c.org_id from dbo.GetOrgChildren(o.org_id) c))
   order by dr.cdate $$;

-- The members assigned to the resource (IdeaAsgn), and with withnotassigned those it reaches through a destination
-- without an assignment yet. Role/RoleProjectMemberId (Supervisor, Manager: the members the manager manages;
-- ContentManager: the members of the organisations the member is in charge of) narrow the list ($4: role, which
-- ProjectMember.role would hide).
create or replace function dbo.ResourceGetAssignedProjectMemberIds(projectid int, resourceid int, withnotassigned boolean,
    role varchar default null, roleprojectmemberid int default null)
returns table("FullName" text, pm_id int, "AssignDate" timestamp, "AssignStatus" varchar, "FullNameAssigner" text, "StatusDate" timestamp,
    "AssignerId" int, "Score" int, "ElapsedTime" int, "AssignerKind" int, "Entity" text, "TargetDate" timestamp)
language sql stable as
$$ with rows as (
       select a.pm_id, a.cdate, a.status, a.status_date, a.assigner_id, round(a.score)::int as score, a.elapsedtime, a.assigner_kind, a.target_date
       from IdeaAsgn a where a.idea_id = resourceid
       union all
       select distinct on (pl.pm_id) pl.pm_id, dr.cdate, null, null::timestamp, dr.assigner_id, null::int, null::int, 2, null::timestamp
       from DestinationResource dr join PMList pl on pl.list_id = dr.list_id
       where withnotassigned and dr.idea_id = resourceid and not exists (select 1 from IdeaAsgn a where a.idea_id = resourceid and a.pm_id = pl.pm_id))
   select trim(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')), r.pm_id, r.cdate, r.status,
       (select trim(coalesce(am.fname, '') || ' ' || coalesce(am.lname, '')) from ProjectMember apm join Member am on am.member_id = apm.member_id where apm.pm_id = r.assigner_id),
       r.status_date, r.assigner_id, r.score, r.elapsedtime, r.assigner_kind,
       (select string_agg(o.label, ', ' order by o.label) from PMemberOrganisation po join Organisation o on o.org_id = po.org_id where po.pm_id = r.pm_id),
       r.target_date
   from rows r join ProjectMember pm on pm.pm_id = r.pm_id join Member m on m.member_id = pm.member_id
   where pm.project_id = projectid
     and ($4 is null or roleprojectmemberid is null
       or ($4 in ('Supervisor', 'Manager') and exists (select 1 from PMemberManager mm where mm.manager_id = roleprojectmemberid and mm.pm_id = r.pm_id))
       or ($4 = 'ContentManager' and exists (select 1 from PMemberOrganisation po join PMemberOrganisation mine on mine.pm_id = roleprojectmemberid and mine.role <> 0
           where po.pm_id = r.pm_id and po.org_id in (select c.org_id from dbo.GetOrgChildren(mine.org_id) c))))
   order by 1, r.cdate $$;

-- Animation plans: the given SQL names the extra recipients of an action with dbo (an updatable view).
create or replace view dbo.EMP_ActionDestinationExtra as select action_id, pm_id from public.EMP_ActionDestinationExtra;

-- ====================================================================================================
-- Evaluations and progress
-- Objects of the evaluations area.

-- The statistics dashboard (BusinessStatistics): the Panorama* procedures and GetTopThemes, as set-returning functions.
-- Connections are the 'LOG IN' lines of ConsumerLog, views the rows of IdeaView, training the assignments (IdeaAsgn,
-- status 'C' done, 'I' in process). Every count is limited to the enabled members of the project that the filters keep:
-- organisations and lists (comma-separated ids), and for the back office roles the members the role's holder manages
-- (Manager) or who belong to the organisations (with their sub-organisations) the holder supervises (Supervisor, role 2)
-- or is in charge of (OrganizationInChargeOf, role 1).
create or replace function dbo.panorama_members(projectid int, role text, roleprojectmemberid int, organizationids text, listids text)
returns table (pm_id int, member_id int) language sql stable as $$
    select pm.pm_id, pm.member_id from ProjectMember pm
    where pm.project_id = projectid and pm.disabled = 0
      and (coalesce(trim(organizationids), '') = '' or exists (select 1 from PMemberOrganisation po where po.pm_id = pm.pm_id
           and po.org_id = any (regexp_split_to_array(trim(organizationids), '\s*,\s*')::int[])))
      and (coalesce(trim(listids), '') = '' or exists (select 1 from PMList pl where pl.pm_id = pm.pm_id
           and pl.list_id = any (regexp_split_to_array(trim(listids), '\s*,\s*')::int[])))
      and (coalesce(panorama_members.role, '') not in ('Manager', 'OrganizationInChargeOf', 'Supervisor')
           or (panorama_members.role = 'Manager' and exists (select 1 from PMemberManager m where m.manager_id = roleprojectmemberid and m.pm_id = pm.pm_id))
           or (panorama_members.role <> 'Manager' and exists (
               with recursive orgs(org_id) as (
                   select po.org_id from PMemberOrganisation po where po.pm_id = roleprojectmemberid
                      and po.role = case panorama_members.role when 'Supervisor' then 2 else 1 end
                   union select o.org_id from Organisation o join orgs on o.parent_org = orgs.org_id)
               select 1 from PMemberOrganisation mo where mo.pm_id = pm.pm_id and mo.org_id in (select orgs.org_id from orgs))))
$$;

-- Resources of the project in the language (or without one when allowed), published only when asked, for the filters.
create or replace function dbo.panorama_ideas(projectid int, language text, uselanguagefilternullallowed boolean, published int,
    organizationids text, listids text)
returns table (idea_id int) language sql stable as $$
    select i.idea_id from Idea i
    where i.project_id = projectid
      and (coalesce(panorama_ideas.language, '') = '' or lower(left(i.language, 2)) = lower(left(panorama_ideas.language, 2))
           or (coalesce(i.language, '') = '' and coalesce(uselanguagefilternullallowed, true)))
      and (coalesce(panorama_ideas.published, 0) = 0 or i.published <> 0)
      and (coalesce(trim(organizationids), '') = '' or exists (select 1 from IdeaOrganisation io where io.idea_id = i.idea_id
           and io.org_id = any (regexp_split_to_array(trim(organizationids), '\s*,\s*')::int[])))
      and (coalesce(trim(listids), '') = '' or exists (select 1 from IdeaList il where il.idea_id = i.idea_id
           and il.list_id = any (regexp_split_to_array(trim(listids), '\s*,\s*')::int[])))
$$;

create or replace function dbo.PanoramaCountConnexionsToDay(projectid int, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from ConsumerLog l
    where l.action = 'LOG IN' and l.cdate >= current_date
      and l.member_id in (select m.member_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) m)
$$;

-- Month number and connections (or connected members) of the last twelve months, oldest first.
create or replace function dbo.PanoramaGetConnexionsPerMonth(projectid int, uniqueuser boolean default false, role text default null,
    roleprojectmemberid int default 0, organizationids text default null, listids text default null)
returns table (month int, count int) language sql stable as $$
    select extract(month from s.m)::int,
        (select case when uniqueuser then count(distinct l.member_id) else count(*) end from ConsumerLog l
         where l.action = 'LOG IN' and l.cdate >= s.m and l.cdate < s.m + interval '1 month'
           and l.member_id in (select p.member_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p))::int
    from generate_series(date_trunc('month', now()) - interval '11 months', date_trunc('month', now()), interval '1 month') s(m)
    order by s.m
$$;

-- Day and connections (or connected members) of the last seven days, oldest first.
create or replace function dbo.PanoramaGetConnexionsPerDay(projectid int, uniqueuser boolean default false, role text default null,
    roleprojectmemberid int default 0, organizationids text default null, listids text default null)
returns table (day date, count int) language sql stable as $$
    select s.d::date,
        (select case when uniqueuser then count(distinct l.member_id) else count(*) end from ConsumerLog l
         where l.action = 'LOG IN' and l.cdate >= s.d and l.cdate < s.d + interval '1 day'
           and l.member_id in (select p.member_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p))::int
    from generate_series(current_date - 6, current_date, interval '1 day') s(d)
    order by s.d
$$;

-- Members seen in the last fifteen minutes.
create or replace function dbo.PanoramaCountConnectedUser(projectid int, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p
    join Member m on m.member_id = p.member_id where m.lastconn > now() - interval '15 minutes'
$$;

create or replace function dbo.PanoramaActiveProjectMembers(projectid int, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids)
$$;

create or replace function dbo.PanoramaCountAvailableResources(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, published int default 0, organizationids text default null, listids text default null)
returns int language sql stable as $$
    select count(*)::int from dbo.panorama_ideas(projectid, language, uselanguagefilternullallowed, published, organizationids, listids)
$$;

-- The modality of a resource: its first system tag (type 2 and above).
create or replace function dbo.panorama_modality(ideaid int)
returns table (label varchar, type int) language sql stable as $$
    select t.label, t.type from IdeaTag x join Tag t on t.tag_id = x.tag_id where x.idea_id = ideaid and t.type >= 2 order by t.tag_id limit 1
$$;

-- Views by the filtered members of the project's resources since the start of the unit (day, week, month, year; all: every view).
create or replace function dbo.panorama_views(projectid int, unit text, language text, uselanguagefilternullallowed boolean, role text,
    roleprojectmemberid int, organizationids text, listids text)
returns table (idea_id int, pm_id int, cdate timestamp) language sql stable as $$
    select v.idea_id, v.pm_id, v.cdate from IdeaView v
    where v.idea_id in (select i.idea_id from dbo.panorama_ideas(projectid, language, uselanguagefilternullallowed, 0, null, null) i)
      and v.pm_id in (select p.pm_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p)
      and (unit is null or unit = 'all' or v.cdate >= date_trunc(unit, now()))
$$;

create or replace function dbo.PanoramaTopThreeResources(projectid int, unit text default 'day', projectmemberid int default 0,
    language text default null, uselanguagefilternullallowed boolean default true, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table (title varchar, "Modality" varchar, "launchCount" int) language sql stable as $$
    select i.title, (select m.label from dbo.panorama_modality(i.idea_id) m), count(*)::int
    from dbo.panorama_views(projectid, unit, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
    join Idea i on i.idea_id = v.idea_id
    group by i.idea_id, i.title order by count(*) desc, i.idea_id limit 3
$$;

-- Assignments done and in process in the current unit and the one before, with the change in percent.
create or replace function dbo.PanoramaTrainingConsumption(projectid int, weekendenabled boolean default true, projectmemberid int default 0,
    language text default null, uselanguagefilternullallowed boolean default true, unit text default 'day', role text default null,
    roleprojectmemberid int default 0, organizationids text default null, listids text default null)
returns table ("TotalTrainingConsumption" int, "CountLastUnitDone" int, "CountLastUnitInProcess" int, "IncreaseDone" numeric, "IncreaseInProcess" numeric)
language sql stable as $$
    with a as (
        select x.status, x.status_date >= date_trunc(unit, now()) as this_unit,
            x.status_date >= date_trunc(unit, now()) - ('1 ' || unit)::interval and x.status_date < date_trunc(unit, now()) as last_unit
        from IdeaAsgn x
        where x.idea_id in (select i.idea_id from dbo.panorama_ideas(projectid, language, uselanguagefilternullallowed, 0, null, null) i)
          and x.pm_id in (select p.pm_id from dbo.panorama_members(projectid, role, roleprojectmemberid, organizationids, listids) p)
    ), c as (
        select count(*) filter (where status = 'C')::int as total,
            count(*) filter (where status = 'C' and this_unit)::int as done, count(*) filter (where status = 'I' and this_unit)::int as inprocess,
            count(*) filter (where status = 'C' and last_unit)::int as done_before, count(*) filter (where status = 'I' and last_unit)::int as inprocess_before
        from a
    )
    select total, done, inprocess,
        case when done_before = 0 then 0::numeric else round((done - done_before) * 100.0 / done_before, 2) end,
        case when inprocess_before = 0 then 0::numeric else round((inprocess - inprocess_before) * 100.0 / inprocess_before, 2) end
    from c
$$;

-- Month number and views of the last twelve months, oldest first.
create or replace function dbo.PanoramaMonthlyViewedResources(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table (month int, count int) language sql stable as $$
    select extract(month from s.m)::int,
        (select count(*) from dbo.panorama_views(projectid, null, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
         where v.cdate >= s.m and v.cdate < s.m + interval '1 month')::int
    from generate_series(date_trunc('month', now()) - interval '11 months', date_trunc('month', now()), interval '1 month') s(m)
    order by s.m
$$;

-- Day and views of the last seven days, oldest first.
create or replace function dbo.PanoramaDailyViewedResources(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table (day date, count int) language sql stable as $$
    select s.d::date,
        (select count(*) from dbo.panorama_views(projectid, null, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
         where v.cdate >= s.d and v.cdate < s.d + interval '1 day')::int
    from generate_series(current_date - 6, current_date, interval '1 day') s(d)
    order by s.d
$$;

-- The five themes (categories) whose resources were viewed most since the start of the unit.
create or replace function dbo.PanoramaTopFiveThemes(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, unit text default 'day', role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table ("Label" varchar, "ViewCount" int) language sql stable as $$
    select t.label, count(*)::int
    from dbo.panorama_views(projectid, unit, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
    join IdeaCategory c on c.idea_id = v.idea_id join Tag t on t.tag_id = c.tag_id
    group by t.tag_id, t.label order by count(*) desc, t.label limit 5
$$;

-- The five modalities whose resources were viewed most since the start of the unit.
create or replace function dbo.PanoramaTopFiveModalities(projectid int, projectmemberid int default 0, language text default null,
    uselanguagefilternullallowed boolean default true, unit text default 'day', role text default null, roleprojectmemberid int default 0,
    organizationids text default null, listids text default null)
returns table ("Label" varchar, "ViewCount" int, "Type" int) language sql stable as $$
    select m.label, count(*)::int, m.type
    from dbo.panorama_views(projectid, unit, language, uselanguagefilternullallowed, role, roleprojectmemberid, organizationids, listids) v
    cross join lateral dbo.panorama_modality(v.idea_id) m
    group by m.label, m.type order by count(*) desc, m.label limit 5
$$;

-- Themes of the project, most viewed first: only those the member viewed (onlyviewedbypmid 1), or all of them (0).
create or replace function dbo.GetTopThemes(projectid int, projectmemberid int default 0, onlyviewedbypmid int default 0)
returns table (tag_id int, view_count int) language sql stable as $$
    select t.tag_id, count(v.idea_id)::int from Tag t
    left join IdeaCategory c on c.tag_id = t.tag_id
    left join IdeaView v on v.idea_id = c.idea_id and (onlyviewedbypmid = 0 or v.pm_id = projectmemberid)
    where t.project_id = projectid and t.type = 1
    group by t.tag_id
    having onlyviewedbypmid = 0 or count(v.idea_id) > 0
    order by count(v.idea_id) desc, t.tag_id
$$;

-- ====================================================================================================
-- Third-party learning services
-- Objects of the thirdparty area.

-- The provider's id of a training record (Oracle "assignmentRecordId_activityId", Syfadis "Syfadis_trainee_session").
alter table IdeaAsgn add column if not exists external_id varchar(255);

-- An external member (outside the customer's directory) and the external id of the API consumer that made the member
-- ("HCM_..." for Oracle, "SYFADIS_..." for Syfadis).
alter table Member add column if not exists is_external boolean not null default false;
alter table Member add column if not exists api_consumer_ext_id varchar(255);

-- A resource taken in a free session (no scheduled session needed), set by the resource and learning path editors.
alter table Idea add column if not exists is_session_libre boolean not null default false;

-- ====================================================================================================
-- Batch tasks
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

-- The platform's own API consumer (CfgVar.ConsumerId, CfgVar.API_APPNAME), with the key of the APIConsumerKey setting:
-- members register through it (BusinessMember.Create, BusinessUser.CreateUser).
insert into Consumer (consumer_id, consumer_key, app_name) select 1, 'business-consumer-key', 'business' where not exists (select 1 from Consumer);
do $$ begin perform setval(pg_get_serial_sequence('consumer', 'consumer_id'), greatest(1, (select max(consumer_id) from Consumer))); end $$;
