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
    cdate timestamp not null default now()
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
create table if not exists Place (place_id serial primary key, project_id int, name varchar(255));
alter table Place add column if not exists address varchar(1000);
alter table Place add column if not exists capacity int not null default 0;
alter table Place add column if not exists type int not null default 0;
alter table Place add column if not exists ext_id varchar(255);
create table if not exists MessagePlace (message_id int not null, place_id int not null, primary key (message_id, place_id));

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
