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

alter table Message add column if not exists type varchar(10);
alter table Message add column if not exists allow_comments int not null default 0;
alter table Message add column if not exists destination_type varchar(10);
alter table Message add column if not exists destination_id int;
alter table Message add column if not exists location varchar(500);
alter table Message add column if not exists illustration varchar(500);

create table if not exists MessageExtProp (message_id int not null, ep_key varchar(255) not null, ep_value text, primary key (message_id, ep_key));
create table if not exists MessageList (message_id int not null, list_id int not null, primary key (message_id, list_id));
create table if not exists MessageTag (message_id int not null, tag_id int not null, primary key (message_id, tag_id));
create table if not exists MessageCategory (message_id int not null, tag_id int not null, primary key (message_id, tag_id));
create table if not exists MessagePlace (message_id int not null, place_id int not null, primary key (message_id, place_id));
create table if not exists Place (place_id serial primary key, project_id int, name varchar(255));
create table if not exists IdeaEvent (idea_id int not null, event_id int not null, status varchar(50), type varchar(50), primary key (idea_id, event_id));

-- Events: registrations (shared with the member services) and instructors.
create table if not exists EventRegistration (
    registration_id serial primary key,
    message_id int not null,
    pm_id int not null,
    status varchar(50),
    is_absent boolean not null default false,
    attendance_comment text,
    cdate timestamp not null default now()
);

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
